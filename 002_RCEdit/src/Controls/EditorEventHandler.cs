using System;

namespace RCEdit.Controls
{
    /// <summary>
    /// Handler of the value editors' events.
    /// </summary>
    public delegate void EditorEventHandler(object sender, EventArgs e);
}
