using System;

namespace RCEdit.Persistence
{
    /// <summary>
    /// Handler signature for project events, which pass their data in ProjectEventArgs.
    /// </summary>
    public delegate void ProjectEventHandler(Object sender, ProjectEventArgs e);

}
