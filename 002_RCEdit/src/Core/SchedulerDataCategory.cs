namespace RCEdit.Core
{
	/// <summary>
	/// Describes the script type of a schecduler item
	/// </summary>
    public enum SchedulerDataCategory
    {
		/// <summary>
		/// The script is triggered by switching the hating profile
		/// </summary>
        Heating = 2,
		/// <summary>
		/// The script is triggered by selecting a scene
		/// </summary>
        Scene = 4,
		/// <summary>
		/// The script ist triggered by selecting a source channel
		/// </summary>
		Channel = 6,
    }
}
