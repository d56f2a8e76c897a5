namespace RCEdit.Core
{
	/// <summary>
	/// Describes the type of an item
	/// </summary>
    public enum ItemType
    {
		/// <summary>
		/// Item is a body or list item
		/// </summary>
        Body,
		/// <summary>
		/// Item is a footer
		/// </summary>
        Footer,
		/// <summary>
		/// Item is a header
		/// </summary>
        Header,
    }
}
