namespace RCEdit.Core
{
	/// <summary>
	/// Describes the used project version
	/// </summary>
    internal enum ProjectVersion {
		/// <summary>
		/// Project file format is an old version
		/// </summary>
        Old, 
		/// <summary>
		/// Project file format is up to date
		/// </summary>
        Current,
    }
}
