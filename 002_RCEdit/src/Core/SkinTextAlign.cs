namespace RCEdit.Core
{
	/// <summary>
	/// Describes the textalign parameter
	/// </summary>
    public enum SkinTextAlign
    {
		/// <summary>
		/// Center
		/// </summary>
        Center,
		/// <summary>
		/// Left
		/// </summary>
        Left,
		/// <summary>
		/// Right
		/// </summary>
        Right,
    }
}
