/*
 * Shows the outcome of a generation run: a list of generation errors, a message, an image and
 * OK/Cancel buttons whose choice becomes the DialogResult. Assigning Errors pushes the collection
 * into the list. If any entry is flagged as an error, the window switches into its error layout;
 * otherwise the layout defined in XAML stays.
 */
using System;
using System.Windows;
using Infragistics.Windows.Controls;
using RCEdit.Core;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Xml.Serialization;

namespace RCEdit.Controls
{
    /// <summary>
    /// Interaction logic for ErrorWindow.xaml
    /// </summary>
    public partial class ErrorWindow : Window
    {
        GenerationErrorHandler _Errors = new GenerationErrorHandler();

        public ErrorWindow()
        {
            InitializeComponent();
            errList.Errors = Errors;
        }

        /// <summary>
        /// The getter never returns null, because a null backing field is replaced by a new empty
        /// handler. Only the setter refreshes the messages, so the constructor's default collection
        /// leaves the XAML layout unchanged.
        /// </summary>
        public GenerationErrorHandler Errors
        {
            get
            {
                if (null == _Errors)
                {
                    _Errors = new GenerationErrorHandler();
                }
                return _Errors;
            }
            set
            {
                _Errors = value;
                errList.Errors = _Errors;
                SetMessages();
            }
        }

        void SetMessages()
        {
            bool is_error = false;
            foreach (GenerationError err in _Errors)
            {
                if (err.IsError)
                {
                    is_error = true;
                    break;
                }
            }

            // In the error layout only the Cancel button stays visible, relabelled OK, so
            // dismissing the window this way always yields DialogResult false.
            if (is_error)
            {
                Title = RCEdit.Properties.Resources.Title_Generate_Error;
                image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/RCEdit;component/Resources/Images/icon_error_64x64.png"));
                msgBox.Text = RCEdit.Properties.Resources.Message_Generate_Error;
                btnOK.Visibility = System.Windows.Visibility.Collapsed;
                btnCancel.Content = RCEdit.Properties.Resources.btnOK;
            }
        }


        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            DialogResult = false;
        }
    }
}
