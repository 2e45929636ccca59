/// <summary>
/// Holds one field parsed from the IDD by Idd.LoadIdd: its name text, and whether its entry was
/// marked A (alphanumeric) rather than N.
/// </summary>
internal class IddField
{
	public string Text { get { return text; } set { text = value; } }
	internal bool IsAlphanumeric { get { return isAlphanumeric; } set { isAlphanumeric = value; } }

	string text;
	bool isAlphanumeric;

	/// <summary>
	/// Leaves Text null and IsAlphanumeric false until they are set.
	/// </summary>
	internal IddField() { }
	internal IddField(string newItem, bool isAlphanumeric)
	{
		Text = newItem;
		IsAlphanumeric = isAlphanumeric;
	}
}
