/*
 * Keeps the wizard's editable list of network connections. Rows come from the machine's adapters
 * picked in a selector, or are created blank with a generated number, and can be deleted. InitData
 * reads the adapters once into two parallel lists (display text and models). SetData then either
 * loads saved rows from WizardData or revalidates rows already on screen. The Validate commands
 * store each row's text boxes on its model, and ValidateNetworkSetting rechecks every stored box
 * and reports the page result as page 2. GetData writes the rows back into WizardData and keeps
 * earlier GUIDs by position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Truck.Controls.Validator;
using Truck.Model.Configuration.Wizard;

namespace Truck.Main.Wizard
{
    public class WizardEthernetViewModel : WizardViewModelBase
    {
        /// <summary>
        /// Static, so every instance shares this counter and it keeps growing across wizard runs.
        /// It starts at 1, only AddCommand advances it, and Dispose does not reset it.
        /// </summary>
        private static int _lanIndex = 1;
        private ObservableCollection<EthernetModel> _ethernets = new ObservableCollection<EthernetModel>();
        private ObservableCollection<string> _networkInterfaces = new ObservableCollection<string>();
        private int _selectedNetworkInterfaceIndex = -1;

        /// <summary>
        /// Rows removed by DeleteCommand, kept sorted by Lannum so that AddCommand reuses the
        /// smallest freed number first.
        /// </summary>
        private List<EthernetModel> _removedNets = new List<EthernetModel>();
        /// <summary>
        /// Parallel to NetworkInterfaces: entry i here is the model behind display string i, so one
        /// selector index works on both lists.
        /// </summary>
        public List<EthernetModel> NetworkInterfacesCollection = new List<EthernetModel>();

        public WizardEthernetViewModel()
        {
            InitCommand();
        }

        public ObservableCollection<EthernetModel> Ethernets
        {
            get { return _ethernets; }
            set
            {
                _ethernets = value;
                RaisePropertyChanged("Ethernets");
            }
        }

        public ObservableCollection<string> NetworkInterfaces
        {
            get { return _networkInterfaces; }
            set
            {
                _networkInterfaces = value;
                RaisePropertyChanged("NetworkInterfaces");
            }
        }

        public int SelectedNetworkInterfaceIndex
        {
            get { return _selectedNetworkInterfaceIndex; }
            set
            {
                _selectedNetworkInterfaceIndex = value;
                RaisePropertyChanged("SelectedNetworkInterfaceIndex");

                //按照已选择的名称在界面上显示
                if (Ethernets.All(ethernet => ethernet.LanName != NetworkInterfacesCollection[SelectedNetworkInterfaceIndex].LanName))
                {
                    // Adds the same model object held in NetworkInterfacesCollection, not a copy,
                    // so edits to the row also change that entry. An adapter whose LanName is
                    // already listed is skipped without notice.
                    Ethernets.Add(NetworkInterfacesCollection[SelectedNetworkInterfaceIndex]);
                }

                //设置为初始值,不影响下一次的选择     要在循环后面 顺序不能乱
                _selectedNetworkInterfaceIndex = -1;
                // The reset must come after the lookup above, because the lookup reads the index
                // through the property. Notifying -1 clears the selector, so picking the same
                // adapter again sets the property anew.
                RaisePropertyChanged("SelectedNetworkInterfaceIndex");
            }
        }

        public ICommand DeleteCommand { get; set; }
        public ICommand AddCommand { get; set; }
        public ICommand ValidateLanNameCommand { get; set; }
        public ICommand ValidateSubnetMaskCommand { get; set; }
        public ICommand ValidateGatewayCommand { get; set; }
        public ICommand LostFocusCommand { get; set; }

        //初始化命令
        private void InitCommand()
        {
            //删除命令
            DeleteCommand = new RelayCommand<EthernetModel>(pNetAddress =>
            {
                // A null parameter removes nothing but still triggers the sort and revalidation
                // below.
                if (pNetAddress != null)
                {
                    Ethernets.Remove(pNetAddress);
                }

                if (pNetAddress != null)
                {
                    _removedNets.Add(pNetAddress);
                }

                // Sorting after every delete keeps index 0 the lowest freed number; for example,
                // deleting rows numbered 3 and then 1 leaves [1, 3].
                _removedNets = _removedNets.OrderBy(a => a.Lannum).ToList();

                // Revalidates because the deleted row's text boxes no longer count toward the page
                // result.
                ValidateNetworkSetting();
            });

            //添加命令
            AddCommand = new RelayCommand(() =>
                                              {
                                                  var ethernet = new EthernetModel();
                                                  // Reuses the lowest freed number when its name is
                                                  // still free, and otherwise takes the next counter
                                                  // value.
                                                  if (_removedNets.Count > 0)
                                                  {
                                                      // The candidate name is the new model's default
                                                      // LanName with the freed number appended, compared
                                                      // case-insensitively. A match means some row already
                                                      // has that name, so the freed number stays in the
                                                      // list.
                                                      var sameNameEthernet = Ethernets.FirstOrDefault(x => x.LanName.ToLower().Equals((ethernet.LanName + _removedNets[0].Lannum).ToLower()));
                                                      if (sameNameEthernet == null)
                                                      {
                                                          ethernet.Lannum = _removedNets[0].Lannum;
                                                          _removedNets.Remove(_removedNets[0]);
                                                      }
                                                      else
                                                      {
                                                          // This branch takes the counter value without the
                                                          // collision loop used below.
                                                          ethernet.Lannum = _lanIndex++;
                                                      }
                                                  }
                                                  else
                                                  {
                                                      ethernet.Lannum = _lanIndex++;
                                                      // Skips numbers already used by a row without
                                                      // advancing _lanIndex. For example, with the counter
                                                      // at 1 and rows numbered 1 and 2, Lannum goes 1, 2,
                                                      // 3 and _lanIndex is left at 2.
                                                      while (Ethernets.Any(item => item.Lannum == ethernet.Lannum))
                                                      {
                                                          ethernet.Lannum = ethernet.Lannum + 1;
                                                          Thread.Sleep(1);
                                                      }
                                                  }
                                                  // Appends the number to the new model's default
                                                  // LanName to form the row's name.
                                                  ethernet.LanName += ethernet.Lannum;
                                                  Ethernets.Add(ethernet);
                                              });

            //验证是否能够跳下一页
            //MaskValidate
            ValidateSubnetMaskCommand = new RelayCommand<RoutedEventArgs>(e =>
                                                              {
                                                                  // Needs a TextBox source whose Tag is the row's
                                                                  // EthernetModel; otherwise nothing is stored, but
                                                                  // the page is still revalidated.
                                                                  var textBox = e.Source as TextBox;
                                                                  if (textBox != null)
                                                                  {
                                                                      // Storing the box on the model lets
                                                                      // ValidateNetworkSetting recheck this field for
                                                                      // every row later, not only for the row being
                                                                      // edited.
                                                                      var net = textBox.Tag as EthernetModel;
                                                                      if (net != null)
                                                                      {
                                                                          net.SubnetMaskTextBox = textBox;
                                                                      }
                                                                  }
                                                                  ValidateNetworkSetting();
                                                              });
            //GatewayValidate
            ValidateGatewayCommand = new RelayCommand<RoutedEventArgs>(e =>
                                                            {
                                                                var textBox = e.Source as TextBox;
                                                                if (textBox != null)
                                                                {
                                                                    var net = textBox.Tag as EthernetModel;
                                                                    if (net != null)
                                                                    {
                                                                        net.GatewayTextBox = textBox;
                                                                    }
                                                                }
                                                                ValidateNetworkSetting();
                                                            });
            //LanNameValidate
            ValidateLanNameCommand = new RelayCommand<RoutedEventArgs>(e =>
                                                           {
                                                               var textBox = e.Source as TextBox;
                                                               if (textBox != null)
                                                               {
                                                                   var net = textBox.Tag as EthernetModel;
                                                                   if (net != null)
                                                                   {
                                                                       net.LanNameTextBox = textBox;
                                                                   }
                                                               }
                                                               ValidateNetworkSetting();
                                                           });
        }

        /// <summary>
        /// Skips any field whose box was never stored, so freshly loaded rows pass until their
        /// boxes raise a validate event. It does not stop at the first failure, so every stored box
        /// is validated. An empty list passes.
        /// </summary>
        private void ValidateNetworkSetting()
        {
            var isPass = true;
            foreach (var e in Ethernets)
            {
                if (e.LanNameTextBox != null && !ValidateLanName(e.LanNameTextBox))
                {
                    isPass = false;
                }

                if (e.SubnetMaskTextBox != null && !ValidateFormat(e.SubnetMaskTextBox))
                {
                    isPass = false;
                }

                if (e.GatewayTextBox != null && !ValidateFormat(e.GatewayTextBox))
                {
                    isPass = false;
                }
            }
            // Reports the combined result as page index 2 to the ErrorNotifyEvent subscriber.
            OnErrorNotifyEvent(isPass, 2);
        }

        private bool ValidateFormat(TextBox t)
        {
            return ValidatorService.GetValidator(t).Validate();
        }

        private bool ValidateLanName(TextBox t)
        {
            // The cast needs the name box's validator to be a LengthValidator, or it throws
            // InvalidCastException. The 40-character limit is set again on every call before
            // validating.
            var validator = (LengthValidator)ValidatorService.GetValidator(t);
            validator.MaxLength = 40;
            return validator.Validate();
        }

        public override void InitData()
        {
            // Adapters are read only on the first call; later calls reuse both lists.
            if (NetworkInterfaces.Count == 0)
            {
                if (NetworkInterface.GetAllNetworkInterfaces().Any())
                {
                    foreach (var n in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        // Only adapters with at least one IPv4 unicast address are listed.
                        if (n.GetIPProperties().UnicastAddresses.Any(ipv4Address => ipv4Address.Address.AddressFamily.Equals(AddressFamily.InterNetwork)))
                        {

                            //UnicastAddress
                            var unicastAddress = n.GetIPProperties().UnicastAddresses.FirstOrDefault(
                                    ipv4Address => ipv4Address.Address.AddressFamily.Equals(AddressFamily.InterNetwork));

                            // Takes the first listed gateway address, of any address family.
                            var gatewayAddress = n.GetIPProperties().GatewayAddresses.Any() ? n.GetIPProperties().GatewayAddresses.FirstOrDefault() : null;

                            var subnetMasks = n.GetIPProperties().UnicastAddresses.FirstOrDefault(unicast => !unicast.IPv4Mask.ToString().Equals("0.0.0.0"));


                            //0.0.0.0格式化为string.empty显示
                            var netModel = new EthernetModel()
                            {
                                //GatewayMask
                                GatewayMask = gatewayAddress == null || gatewayAddress.Address.ToString().Equals("0.0.0.0") ? string.Empty : gatewayAddress.Address.ToString(),
                                //IpAddress
                                IpAddress = unicastAddress == null || unicastAddress.Address.ToString().Equals("0.0.0.0") ? string.Empty : unicastAddress.Address.ToString(),
                                //LanName
                                LanName = n.Name,
                                //SubnetMask
                                SubnetMask = subnetMasks == null ? string.Empty : subnetMasks.IPv4Mask != null ? subnetMasks.IPv4Mask.ToString() : string.Empty
                            };


                            NetworkInterfaces.Add(string.Format("{0} ({1})", netModel.LanName, netModel.IpAddress));
                            NetworkInterfacesCollection.Add(netModel);
                        }
                    }
                }
            }

            SetData();
        }

        public override void GetData()
        {
            int ethernetIndex = 0;
            // GUIDs of the previously saved rows, taken in order before the list is cleared.
            var ethernetGuid = new List<Guid>(WizardData.Ethernets.Select(net => net.GUID));

            WizardData.Ethernets.Clear();

            foreach (var ethernet in Ethernets)
            {
                var wizardEthernet = new WizardEthernetModel()
                {
                    LanName = ethernet.LanName,
                    GatewayMask = ethernet.GatewayMask,
                    SubnetMask = ethernet.SubnetMask,
                    Lannum = ethernet.Lannum
                };

                // GUIDs are reassigned by position, not by row identity. With 2 saved and 3
                // current rows, rows 0 and 1 take the old GUIDs and row 2 keeps the default of a
                // new WizardEthernetModel. Only LanName, GatewayMask, SubnetMask and Lannum are
                // written.
                if (ethernetIndex < ethernetGuid.Count)
                {
                    wizardEthernet.GUID = ethernetGuid[ethernetIndex++];
                }

                WizardData.Ethernets.Add(wizardEthernet);
            }
        }

        private void SetData()
        {
            // Saved rows load only into an empty list, so returning to this page keeps on-screen
            // edits and only revalidates them.
            if (Ethernets.Count <= 0)
            {
                foreach (var item in WizardData.Ethernets)
                {
                    var model = new EthernetModel
                                    {
                                        GatewayMask = item.GatewayMask,
                                        LanName = item.LanName,
                                        SubnetMask = item.SubnetMask,
                                        Lannum = item.Lannum
                                    };

                    Ethernets.Add(model);
                }
            }
            else
            {
                ValidateNetworkSetting();
            }
        }

        public override void Dispose()
        {
            DeleteCommand = null;
            AddCommand = null;
            ValidateLanNameCommand = null;
            ValidateGatewayCommand = null;
            ValidateSubnetMaskCommand = null;
            LostFocusCommand = null;

            // Clears the row and freed-number lists and drops WizardData. The adapter lists and
            // the static counter are left as they are.
            _ethernets.Clear();
            _removedNets.Clear();
            WizardData = null;
        }
    }
}
