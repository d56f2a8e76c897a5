using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using RCEdit.Core;
using RCEdit.Persistence;

namespace RCEdit.Controls
{
    /// <summary>
    /// Lists the skins found by the library load and attaches the chosen one to the active
    /// project.
    /// </summary>
    public partial class SkinsView : UserControl
    {
        public SkinsView()
        {
            InitializeComponent();
        }

        private void ShowSkins(string activeSkinName)
        {
            lstSkins.ItemsSource = Library.Instance.SkinNames;
            lstSkins.SelectedItem = activeSkinName;
            txtActiveSkin.Text = activeSkinName;
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            string skinName = lstSkins.SelectedItem as string;
            if (null == skinName)
            {
                return;
            }

            string oldSkinName = Project.ActiveProject.ActiveSkinName;
            Cursor = Cursors.Wait;
            try
            {
                // Load errors are reported by AttachSkin itself.
                WorkspaceOptions.Instance.AttachSkin(skinName);
            }
            finally
            {
                Cursor = null;
            }
            // The skin name is saved with the project and changes the generated content.
            if (!string.Equals(oldSkinName, Project.ActiveProject.ActiveSkinName))
            {
                Project.ActiveProject.Modifiers.MarkContentModified();
                RoomControllerEditor.ComputeMemoryStatus();
            }
            ShowSkins(Project.ActiveProject.ActiveSkinName);
        }

        void ProjectLoad_ProjectLoaded(object sender, ProjectEventArgs e)
        {
            // Project.ActiveProject may not be replaced yet, depending on the order of the
            // subscribers.
            if (null != e.Project)
            {
                ShowSkins(e.Project.ActiveSkinName);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ShowSkins(Project.ActiveProject.ActiveSkinName);
            ProjectLoad.ProjectLoaded += new ProjectEventHandler(ProjectLoad_ProjectLoaded);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ProjectLoad.ProjectLoaded -= new ProjectEventHandler(ProjectLoad_ProjectLoaded);
        }
    }
}
