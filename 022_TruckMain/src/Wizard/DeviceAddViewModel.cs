/*
 * Backs the add-device dialog: InitData fills DeviceProducts from the cached device list, keeping
 * device kinds whose own type or at least one software passes FileUnity's import check. Choosing a
 * device points ProductTypes at that device's products, and the list box selection and each
 * product's IsChecked are mirrored both ways once ListBoxLoadedCommand has stored the list box.
 * AddCommand appends NumberValue new CommonData entries to CommonDatas and then calls
 * ActionHandel; CancelCommand sets CommonDatas to null and calls it too, so the owner reads the
 * result after that call. Neither constructor calls InitData, so it must be called separately.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Interactivity;
using Truck.Unity.Configuration.Data;
using System.Windows.Threading;
using System.Linq;
using Lib.Base;
using Truck.Unity.Configuration.Lib;
using Truck.Model.Configuration;
using Truck.Main.Interfaces;
using Truck.Unity;

namespace Truck.Main.Wizard
{
    public class DeviceAddViewModel : ViewModelBase
    {
        private DeviceProduct _selectedDeviceType;
        private ObservableCollection<ProductModel> _productTypes = new ObservableCollection<ProductModel>();
        private ObservableCollection<DeviceProduct> _deviceProducts = new ObservableCollection<DeviceProduct>();
        private Visibility _isVisibilitySoftware;
        private bool _addEnable;
        /// <summary>
        /// Holds the first list box reported by ListBoxLoadedCommand; CheckBoxCommand does nothing
        /// until it is set.
        /// </summary>
        private ListBox _listBox;
        private string onlineIP;
        private int _numberValue;
        /// <summary>
        /// Result list handed back to the owner; AddCommand appends to it and CancelCommand
        /// replaces it with null.
        /// </summary>
        private List<CommonData> _commonDatas =new List<CommonData>();

        public DeviceAddViewModel()
        {
            InitCommand();
        }

        /// <summary>
        /// The action runs after a successful Add and after Cancel; DeviceAdd passes its Close
        /// method here.
        /// </summary>
        public DeviceAddViewModel(Action action)
        {
            ActionHandel = action;
            InitCommand();
        }

        public Action ActionHandel { get; set; }

        public DeviceProduct SelectedDeviceType
        {
            get { return _selectedDeviceType; }
            set
            {
                _selectedDeviceType = value;
                // ProductTypes becomes the device's own collection, not a new one, so checkbox
                // states stay on that device's ProductModel objects when the user switches away
                // and back.
                ProductTypes = _selectedDeviceType.ProductTypes;
                RaisePropertyChanged("SelectedDeviceType");
                // The software list is shown only for transparent-channel devices; other kinds
                // get their first product, if they have one.
                IsVisibilitySoftware = this.SelectedDeviceType.DeviceModel.CustomDeviceType.Equals(DeviceType.PC)
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        public ObservableCollection<ProductModel> ProductTypes
        {
            get { return _productTypes; }
            set
            {
                _productTypes = value;
                RaisePropertyChanged("ProductTypes");
            }
        }

        /// <summary>
        /// 界面显示Models
        /// </summary>
        public ObservableCollection<DeviceProduct> DeviceProducts
        {
            get { return _deviceProducts; }
            // Setting this raises no PropertyChanged; InitData adds into the existing collection
            // rather than replacing it.
            set
            {
                _deviceProducts = value;
            }
        }

        public ICommand AddCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public ICommand KeyDownCommand { get; set; }

        public ICommand SelectionChangedCommand { get; set; }

        public ICommand ValueChangedCommand { get; set; }

        public ICommand CheckBoxCommand { get; set; }

        public ICommand ListBoxLoadedCommand { get; set; }

        public Visibility IsVisibilitySoftware
        {
            get { return _isVisibilitySoftware; }
            set
            {
                _isVisibilitySoftware = value;
                RaisePropertyChanged("IsVisibilitySoftware");
            }
        }



        public bool AddEnable
        {
            get { return _addEnable; }
            set
            {
                _addEnable = value;
                RaisePropertyChanged("AddEnable");
            }
        }

        public int NumberValue
        {
            get { return _numberValue; }
            set
            {
                _numberValue = value;
                RaisePropertyChanged("NumberValue");
                // Add is enabled only for a positive count, e.g. 0 leaves it disabled and 3
                // enables it.
                AddEnable = _numberValue > 0;
            }
        }

        public string OnlineIP
        {
            get { return onlineIP; }
            set
            {
                onlineIP = value;
                RaisePropertyChanged("OnlineIP");
            }
        }

        /// <summary>
        /// 传出Model
        /// </summary>
        public List<CommonData> CommonDatas
        {
            get
            {
                return _commonDatas;
            }

            set
            {
                _commonDatas = value;
            }
        }

        private void InitCommand()
        {
            SelectionChangedCommand = new RelayCommand<SelectionChangedEventArgs>(
                  delegate(SelectionChangedEventArgs obj)
                 {
                     // Items selected in the list become checked and deselected ones unchecked, so
                     // IsChecked follows the list selection.
                     foreach (var productModel in obj.AddedItems)
                     {
                         ((ProductModel)productModel).IsChecked = true;
                     }
                     foreach (var productModel in obj.RemovedItems)
                     {
                         ((ProductModel)productModel).IsChecked = false;
                     }
                 });

            ListBoxLoadedCommand = new RelayCommand<ListBox>((ListBox obj) =>
            {
                // Only the first reported list box is kept; later Loaded events are ignored.
                if (_listBox == null)
                {
                    _listBox = obj;
                }
            });
            CheckBoxCommand = new RelayCommand<ProductModel>(delegate(ProductModel obj)
                {
                    if (_listBox == null) { return; }
                    // Pushes a checkbox toggle back into the list selection; the SelectionChanged
                    // this raises sets IsChecked to the value it already has.
                    if (obj.IsChecked)
                    {
                        _listBox.SelectedItems.Add(obj);
                    }
                    else
                    {
                        _listBox.SelectedItems.Remove(obj);
                    }
                });

            ValueChangedCommand =
                new RelayCommand<RoutedPropertyChangedEventArgs<object>>(delegate(RoutedPropertyChangedEventArgs<object> e)
                {
                    // Any non-empty new value enables Add, whatever number it holds; a null or
                    // empty value disables it.
                    if (e.NewValue == null || string.IsNullOrEmpty(e.NewValue.ToString()))
                    {
                        AddEnable = false;
                        return;
                    }
                    AddEnable = true;
                });

            KeyDownCommand = new RelayCommand<KeyEventArgs>((KeyEventArgs e) =>
            {
                if (e.Key == Key.Return)
                {
                    // Enter runs AddCommand, which still returns early when AddEnable is false.
                    AddCommand.Execute(null);
                }
            });

            AddCommand = new RelayCommand(() =>
            {
                try
                {
                    if (!AddEnable)
                        return;
                    // One CommonData per unit of NumberValue, each with its own new Guid; e.g.
                    // NumberValue 3 adds three devices sharing family, type and chosen products.
                    for (int i = 0; i < NumberValue; i++)
                    {
                        var commonData = new CommonData
                        {
                            DeviceGuid = Guid.NewGuid().ToString(),
                            DeviceFamily = SelectedDeviceType.DeviceModel.DeviceFamily,
                            DeviceType = SelectedDeviceType.DeviceModel.DeviceType,
                            CustomDeviceType = SelectedDeviceType.DeviceModel.CustomDeviceType,
                            HostName = NameEnginesUnity.GetName(SelectedDeviceType.DeviceModel.DeviceFamily),
                            IsOnline = false,
                            IsHostNameReadOnly = SelectedDeviceType.DeviceModel.IsHostNameReadOnly
                        };

                        //增加库搜索软件
                        if (SelectedDeviceType.DeviceModel.CustomDeviceType.Equals(DeviceType.PC))
                        {
                            // For PC devices every checked product is copied in, which may be
                            // none.
                            foreach (var productModel in ProductTypes)
                            {
                                if (productModel.IsChecked)
                                {
                                    // Clone gives each new device its own Product object, so
                                    // devices created in one loop never share a Product.
                                    commonData.Products.Add(productModel.Clone().Product);
                                }
                            }
                        }
                        else if (ProductTypes.Count > 0)
                        {
                            //默认添加第一个
                            commonData.Products.Add(ProductTypes[0].Clone().Product);
                        }
                        // Each device starts with one blank NIC, a blank source NIC and blank FTP
                        // info, marked as manually added and as a new configuration.
                        commonData.HostNicDtos.Add(new HostNicDto());
                        commonData.SourceNicDto = new HostNicDto();
                        commonData.DeviceFtpInfo = new DeviceFtpInfo();
                        commonData.DeviceSourceType = DeviceSourceType.Manual;
                        commonData.InintRightPanelType = InintRightPanelType.NewConfiguration;
                        CommonDatas.Add(commonData);
                    }
                    // Runs only after the whole loop; if any iteration throws, the catch logs it,
                    // the action is not called, and CommonDatas keeps the devices added before the
                    // failure.
                    ActionHandel();
                }
                catch (Exception exception)
                {
                    Unity.Logger.Error("TruckManager.log", "Add Device error", exception);
                }
            });
            CancelCommand = new RelayCommand(() =>
            {
                // Clearing and then nulling lets the owner tell a cancel (null) from an add (a
                // list).
                CommonDatas.Clear();
                CommonDatas = null;
                ActionHandel();
            });
        }

        /// <summary>
        /// Fills DeviceProducts from the cached device list; call it before showing the dialog.
        /// </summary>
        public void InitData()
        {
            try
            {
                var cloneDevices = SoftwareCache.Instance.GetData().Devices.DevicesList.DeepClone();
                foreach (var cloneDevice in cloneDevices)
                {
                    try
                    {
                        // Enum.Parse throws on a CustomDeviceType name that DeviceType lacks; the
                        // inner catch logs it and skips only this device.
                        var deviceProduct = new DeviceProduct { DeviceModel = new DeviceModel { ShowDeviceName = cloneDevice.DeviceFamily, DeviceFamily = cloneDevice.DeviceFamily, CustomDeviceType = (DeviceType)Enum.Parse(typeof(DeviceType), cloneDevice.CustomDeviceType), DeviceType = cloneDevice.Type, IsHostNameReadOnly = cloneDevice.IsHostNameReadOnly } };

                        var software = cloneDevice.Softwares.SoftwaresList;
                        foreach (var soft in software)
                        {
                            // The software type is trimmed before the check; when Item1 is true,
                            // Item2 becomes the product version and Item3 the product type.
                            var exist = FileUnity.ExistFileForImport(soft.Type.Trim(), "1.0.0.0");
                            if (exist.Item1)
                            {
                                deviceProduct.ProductTypes.Add(new ProductModel
                                {
                                    Product = new Product
                                    {
                                        ProductName = soft.Name,
                                        ProductType = exist.Item3,
                                        ProductVersion = exist.Item2
                                    }
                                });
                            }
                        }

                        var existDevice = FileUnity.ExistFileForImport(cloneDevice.Type, "1.0.0.0");
                        // A device is dropped only when its own type fails the check and no
                        // software passed, e.g. a failed check with zero products skips it, while
                        // a failed check with one product keeps it.
                        if (!existDevice.Item1 && deviceProduct.ProductTypes.Count <= 0) continue;
                        DeviceProducts.Add(deviceProduct);
                    }
                    catch (Exception e)
                    {
                        Unity.Logger.Error("TruckManager.log", "Add DeviceProducts error", e);
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when getting, cloning or walking the cached list fails, which ends the
                // whole load with DeviceProducts holding whatever was added so far.
                Unity.Logger.Error("TruckManager.log", "Init data error", e);
            }
        }
    }

    /// <summary>
    /// 界面绑定
    /// </summary>
    public class ProductModel : ViewModelBase
    {
        /// <summary>
        /// Kept in step with the list box selection by SelectionChangedCommand and CheckBoxCommand
        /// in DeviceAddViewModel.
        /// </summary>
        private bool _isChecked;

        public Product Product { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Copies IsChecked and the five Product fields into new objects, so setting a field on the
        /// copy leaves the original's Product unchanged.
        /// </summary>
        public ProductModel Clone()
        {
            return new ProductModel { IsChecked = IsChecked, Product = new Product { ProductName = Product.ProductName, ProductSerialNumber = Product.ProductSerialNumber, Plugin = Product.Plugin, ProductType = Product.ProductType, ProductVersion = Product.ProductVersion } };
        }

    }
    /// <summary>
    /// 界面绑定
    /// </summary>
    public class DeviceModel
    {
        /// <summary>
        /// Parsed from the cache in InitData; DeviceType.PC decides whether all checked products or
        /// only the first product go into each added device.
        /// </summary>
        public DeviceType CustomDeviceType { get; set; }
        public string DeviceType { get; set; }
        public string ShowDeviceName { get; set; }
        public string DeviceFamily { get; set; }
        public bool IsHostNameReadOnly { get; set; }
    }
    /// <summary>
    /// 界面绑定
    /// </summary>
    public class DeviceProduct
    {
        /// <summary>
        /// Starts empty; InitData adds only software that passed the import check, and
        /// SelectedDeviceType hands this same instance to the view model.
        /// </summary>
        private ObservableCollection<ProductModel> _productTypes = new ObservableCollection<ProductModel>();

        public DeviceModel DeviceModel { get; set; }
        public ObservableCollection<ProductModel> ProductTypes
        {
            get { return _productTypes; }
            set { _productTypes = value; }
        }
    }

}
