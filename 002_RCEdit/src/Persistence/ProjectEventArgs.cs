/*
 * Passes a project to handlers of project events through the Project property.
 */
using System;

namespace RCEdit.Persistence
{
    public delegate void ProjectEventHandler(Object sender, ProjectEventArgs e);

    public class ProjectEventArgs : EventArgs
    {
        public ProjectEventArgs(RCEdit.Core.Project project)
        {
            Project = project;
        }

        /// <summary>
        /// The private setter keeps handlers from replacing the project.
        /// </summary>
        public RCEdit.Core.Project Project { get; private set; }
    }

}
