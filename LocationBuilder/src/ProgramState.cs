namespace LocationBuilder
{
	/// <summary>
	/// Flags of the program's state register (MenuState): distinct powers of two from 1 to 64.
	/// </summary>
	public enum ProgramState
	{
		FileLoaded = 1,
		RpnFileLoaded = 2,
		LocationXmlFileLoaded = 4,
		LocationFileLoaded = 8,
		LocationView = 16,
		BuildingView = 32
	}
}
