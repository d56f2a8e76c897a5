using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Ets.Plugin.Helper.ETS;
using Ets.Plugin.Helper.Interface;

namespace RCEdit.Controls
{
    /// <summary>
    /// Edits the group address from which the device creates group addresses on commit: the main
    /// group and middle group receive the new addresses, numbering starts at the chosen address.
    /// Without the check box the device creates none (CreateGroupAddresses = null).
    /// </summary>
    public partial class GroupAddressWindow : Window
    {
        private IModifyDevice _ModifyDevice;

        public GroupAddressWindow(IModifyDevice modifyDevice)
        {
            InitializeComponent();
            _ModifyDevice = modifyDevice;

            cboMainGroup.ItemsSource = GetRange(MainGroup.MIN_ADDRESS, MainGroup.MAX_ADDRESS);
            cboMiddleGroup.ItemsSource = GetRange(MiddleGroup.MIN_ADDRESS, MiddleGroup.MAX_ADDRESS);
            cboAddress.ItemsSource = GetRange(GroupAddress.MIN_ADDRESS, GroupAddress.MAX_ADDRESS);

            GroupAddress current = _ModifyDevice.CreateGroupAddresses;
            if (null != current)
            {
                chkCreate.IsChecked = true;
                cboMainGroup.SelectedItem = current.MiddleGroup.MainGroup.Address;
                txtMainGroupName.Text = current.MiddleGroup.MainGroup.Name;
                cboMiddleGroup.SelectedItem = current.MiddleGroup.Address;
                txtMiddleGroupName.Text = current.MiddleGroup.Name;
                cboAddress.SelectedItem = current.Address;
            }
            else
            {
                chkCreate.IsChecked = false;
                cboMainGroup.SelectedItem = MainGroup.MIN_ADDRESS;
                txtMainGroupName.Text = "New main group";
                cboMiddleGroup.SelectedItem = MiddleGroup.MIN_ADDRESS;
                txtMiddleGroupName.Text = "New middle group";
                cboAddress.SelectedItem = GroupAddress.MIN_ADDRESS;
            }
            gridAddress.IsEnabled = chkCreate.IsChecked == true;
        }

        private static List<short> GetRange(short min, short max)
        {
            return Enumerable.Range(min, max - min + 1).Select(i => (short)i).ToList();
        }

        private void chkCreate_Changed(object sender, RoutedEventArgs e)
        {
            gridAddress.IsEnabled = chkCreate.IsChecked == true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (chkCreate.IsChecked == true)
            {
                // Only the group names reach ETS (when the groups are created); the addresses
                // themselves are named after the communication objects.
                MainGroup mainGroup = new MainGroup(txtMainGroupName.Text, "", (short)cboMainGroup.SelectedItem);
                MiddleGroup middleGroup = new MiddleGroup(txtMiddleGroupName.Text, "", mainGroup, (short)cboMiddleGroup.SelectedItem);
                _ModifyDevice.CreateGroupAddresses = new GroupAddress("", "", middleGroup, (short)cboAddress.SelectedItem);
            }
            else
            {
                _ModifyDevice.CreateGroupAddresses = null;
            }
            DialogResult = true;
        }
    }
}
