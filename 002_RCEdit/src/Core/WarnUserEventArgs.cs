using System;

namespace RCEdit.Core
{
	/// <summary>
	/// Represents the event handler to handle warn user events
	/// </summary>
	/// <param name="sender">Specifies the sender of the event</param>
	/// <param name="e">Specifies the event arguments</param>
    public delegate void WarnUserEventHandler(Object sender, WarnUserEventArgs e);

}
