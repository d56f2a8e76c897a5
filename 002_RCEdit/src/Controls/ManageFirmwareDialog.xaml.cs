namespace RCEdit.Controls
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.IO;

    using RCEdit.Core;
    using RCEdit.Persistence;
    using RCEdit.Properties;

    using System.Windows.Forms;

    /// <summary>
    /// Interaction logic for ManageFirmwareDialog.xaml
    /// </summary>
    public partial class ManageFirmwareDialog : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ManageFirmwareDialog"/> class.
        /// </summary>
        public ManageFirmwareDialog()
        {
            this.InitializeComponent();
            this.lstFWs.ItemsSource = GetAvailableFrmware();
        }


        /// <summary>
        /// Handles the Click event of the btnOK control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {            
            if (this.UseSelectedFrm.IsChecked == true)
            {
                this.DialogResult = true;
            }
            else // The user selected the "Import new" radio button
            {
                // The typed path is checked again here because the text box can be edited after
                // the file dialog closes.
                if (!File.Exists(this.txtFWPath.Text))
                {
                    System.Windows.MessageBox.Show(RCEdit.Properties.Resources.ManageFirmware_Msg_InvalidFilePath, RCEdit.Properties.Resources.ManageFirmware_Title_ImportFiles, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                Firmware newFRM = new Firmware(this.txtFWPath.Text);
                // The result of a constructor is never null, so this branch always runs.
                if (newFRM != null)
                {
                    // Only firmware the default firmware accepts is copied; otherwise the dialog
                    // stays open with an error.
                    if (Library.Instance.DefaultFirmware.IsCompatible(newFRM))
                    {
                        // The file is copied before the dialog closes so the next call to
                        // GetAvailableFrmware finds it in the import folder.
                        CopyFrmFiles(this.txtFWPath.Text, newFRM);
                        this.DialogResult = true;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(RCEdit.Properties.Resources.ManageFirmware_Msg_InvalidFileContent, RCEdit.Properties.Resources.ManageFirmware_Title_ImportFiles, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the btnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Handles the Click event of the btnChoosePath control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnChoosePath_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();

            ofd.Filter = "All files (*.*)|*.*";
            ofd.FilterIndex = 1;
            ofd.RestoreDirectory = true;
            ofd.CheckFileExists = true;

            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.txtFWPath.Text = ofd.FileName;
            }
        }

        /// <summary>
        /// Gets the available frmware.
        /// </summary>
        /// <returns></returns>
        private List<Firmware> GetAvailableFrmware()
        {
            // The default firmware always comes first, so the list is never empty even when the
            // import folder is missing.
            List<Firmware> availFRMs = new List<Firmware>();

            availFRMs.Add(Library.Instance.DefaultFirmware);

            string firmwareDirPath = BinaryGenerator.OutputBasePath + @"\ImportFirmware";
            if (Directory.Exists(firmwareDirPath))
            {
                // Every file in the folder is loaded and checked; incompatible ones are left out
                // of the list rather than removed.
                foreach (string fileName in Directory.GetFiles(firmwareDirPath))
                {
                    Firmware f = new Firmware(fileName);
                    if (Library.Instance.DefaultFirmware.IsCompatible(f))
                    {
                        availFRMs.Add(f);
                    }
                }
            }
            return availFRMs;
        }

        /// <summary>
        /// Copies the FRM files.
        /// </summary>
        /// <param name="fileToCopy">The file to copy.</param>
        /// <param name="frm">The FRM.</param>
        private void CopyFrmFiles(string fileToCopy, Firmware frm)
        {
            string firmwareDirPath = BinaryGenerator.OutputBasePath + @"\ImportFirmware";
            // Only the file name is kept, so importing two files with the same name from different
            // folders replaces the first copy.
            string pathTofileToCopy = Path.Combine(firmwareDirPath, new FileInfo(fileToCopy).Name);
            // Fails with a message instead of throwing when the source file vanished after the OK
            // check.
            if (!File.Exists(fileToCopy))
            {
                System.Windows.MessageBox.Show(RCEdit.Properties.Resources.ManageFirmware_Msg_InvalidFilePath, RCEdit.Properties.Resources.ManageFirmware_Title_ImportFiles, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (!Directory.Exists(firmwareDirPath))
            {
                Directory.CreateDirectory(firmwareDirPath);
            }
            // Overwrite is allowed so re-importing an updated file with the same name replaces it.
            File.Copy(fileToCopy, pathTofileToCopy, true);
        }
    }
}
