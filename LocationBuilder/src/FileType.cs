namespace LocationBuilder
{
	/// <summary>
	/// Kinds of file FileHandling.SaveFile writes.
	/// </summary>
	public enum FileType
	{
		Rpn,
		Visibility,
		LocationXml
	}
}
