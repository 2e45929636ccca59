internal class IddField
{
	public string Text { get { return text; } set { text = value; } }
	internal bool IsAutoSize { get { return isAutoSize; } set { isAutoSize = value; } }

	string text;
	bool isAutoSize;

	internal IddField() { }
	/// <summary>
	/// The flag is set from whether the field is alphanumeric rather than numeric.
	/// </summary>
	internal IddField(string newItem, bool required)
	{
		Text = newItem;
		IsAutoSize = required;
	}
}
