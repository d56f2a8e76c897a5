namespace RCEdit.Core
{
	/// <summary>
	/// Describes the style of an item
	/// </summary>
    public enum ItemStyle
    {
		/// <summary>
		/// Item is a button
		/// </summary>
        Button,
		/// <summary>
		/// Item is a text object
		/// </summary>
        Text,
		/// <summary>
		/// Item is a vertical button
		/// </summary>
        ButtonVertical,
		/// <summary>
		/// Item is a horizontal button
		/// </summary>
        ButtonHorizontal,
		/// <summary>
		/// Item is a custom style
		/// </summary>
        Custom,
    }
}
