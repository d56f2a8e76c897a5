namespace RCEdit.Core
{
    /// <summary>
    /// How a function value is written to the generated output.
    /// </summary>
    public enum FunctionValueConversionType
    {
        Number,
        Boolean,
        /// <summary>
        /// 0..100 scaled to 0..255.
        /// </summary>
        Percent
    }
}
