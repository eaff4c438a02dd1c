namespace LocationBuilder
{
	/// <summary>
	/// Combo box entry: shows ItemText (the DisplayMember) and gives its value as text.
	/// </summary>
	public class ComboBoxItem<T>
	{
		private string itemText;
		private T value;

		public ComboBoxItem(string itemText, T value)
		{
			this.itemText = itemText;
			this.value = value;
		}

		public string ItemText
		{
			get { return itemText; }
		}

		/// <summary>
		/// The value, not the text: FormMain hands it to the DAP list as its DisplayMember.
		/// </summary>
		public override string ToString()
		{
			return value.ToString();
		}
	}
}
