namespace RCEdit.Core
{
	/// <summary>
	/// Describes the reference type of a parameter context
	/// </summary>
    public enum ParameterTargetType
    {
		/// <summary>
		/// Parameter is defined as a ets
		/// </summary>
        ets,
		/// <summary>
		/// Parameter is defined as a sd card
		/// </summary>
        sdcard,
    }
}
