namespace RCEdit.Core
{
    /// <summary>
    /// How a function value is edited in a scene.
    /// </summary>
    public enum FunctionValueEditorType
    {
        /// <summary>
        /// A number; its range comes from the device parameters named by DependencyMin and
        /// DependencyMax, otherwise a text field with Min and Max is used.
        /// </summary>
        FloatingPointNumber,
        /// <summary>
        /// A choice from the list values.
        /// </summary>
        List
    }
}
