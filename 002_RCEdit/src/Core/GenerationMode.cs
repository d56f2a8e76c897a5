namespace RCEdit.Core
{
	/// <summary>
	/// Describes the generation mode
	/// </summary>
    public enum GenerationMode
    {
        /// <summary>
        /// Mode for prewievs
        /// </summary>
        Preview,

        /// <summary>
        /// Mode for output
        /// </summary>
        Output,
        
        /// <summary>
        /// Mode for mempry calculation
        /// </summary>
        MemoryCalculate,
    }
}
