using System.Reflection;
using System.Windows;

namespace RCEdit.Controls
{
    /// <summary>
    /// Shows the program name and the version of the RCEdit assembly.
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();

            AssemblyName name = Assembly.GetExecutingAssembly().GetName();
            Title = "About " + name.Name;
            txtProduct.Text = name.Name;
            txtVersion.Text = "Version " + name.Version.ToString();
        }
    }
}
