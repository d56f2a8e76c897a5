namespace RCEdit.Core
{
    /// <summary>
    /// Keys of the control layers that are handled as the shared alarm and message layers
    /// </summary>
    public enum ControlLayerKey
    {
        /// <summary>
        /// The alarm layers
        /// </summary>
        Alarm,
        /// <summary>
        /// The message layers
        /// </summary>
        Message,
    }
}
