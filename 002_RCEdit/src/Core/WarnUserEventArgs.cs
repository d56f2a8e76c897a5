using System;

namespace RCEdit.Core
{
	/// <summary>
	/// Represents the event handler to handle warn user events
	/// </summary>
	/// <param name="sender">Specifies the sender of the event</param>
	/// <param name="e">Specifies the event arguments</param>
    public delegate void WarnUserEventHandler(Object sender, WarnUserEventArgs e);

    /// <summary>
    /// A warning of the editor that is switched on or off: the ETS or the memory card content is
    /// out of date.
    /// </summary>
    public class WarnUserEventArgs : EventArgs
    {
        public WarnUserEventArgs(ParameterTargetType warnType, bool isActive)
            : this(warnType, isActive, false)
        {
        }

        public WarnUserEventArgs(ParameterTargetType warnType, bool isActive, bool isChannel)
        {
            WarnType = warnType;
            IsActive = isActive;
            IsChannel = isChannel;
        }

        public ParameterTargetType WarnType { get; private set; }

        public bool IsActive { get; private set; }

        /// <summary>
        /// Whether a channel parameter caused the warning.
        /// </summary>
        public bool IsChannel { get; private set; }
    }

}
