/*
 * Shared view model for device tiles, built on MvvmLight's ViewModelBase. Each bindable property
 * raises its change event by string name, so a renamed property needs its string updated as well.
 * Subclasses call base.SetData first, which sets opacity from online state and starts the device
 * icon load, and then fill in their own fields. The stored Dispatcher is for subclasses, such as
 * the PC tile, which passes it on when reporting plugin errors.
 */
using GalaSoft.MvvmLight;
using System;
using System.Windows;
using System.Windows.Media;
using Truck.Model.Configuration;
using Truck.Themes;
using Truck.Unity;

namespace Truck.Controls.Common.Widget
{
    public class WidgetViewModelBase : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Where a tile is shown. Design (0) gives the vertical layout, the others the horizontal
        /// one.
        /// </summary>
        public enum DataModelType
        {
            Design,
            DisCover,
            Wizard
        }

        private ImageSource _imageUir;
        /// <summary>
        /// Empty strings keep bound text blank until SetData runs.
        /// </summary>
        private string _deviceName = "";
        private string _deviceIP = "";

        public System.Windows.Threading.Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Both start as Visible (the enum's zero value) until ModelType is assigned.
        /// </summary>
        private Visibility _horizontalVisibility;
        private Visibility _verticalVisibility;
        /// <summary>
        /// The field defaults to Design, but the visibilities change only when the setter runs, not
        /// through this default.
        /// </summary>
        private DataModelType _modelType;
        /// <summary>
        /// Defaults to 0, so a tile is fully transparent until SetData or SetGridOpacity sets it.
        /// </summary>
        private double _gridOpacity;
        public ImageSource ImageUir
        {
            get
            {
                return _imageUir;
            }
            set
            {
                _imageUir = value;
                RaisePropertyChanged("ImageUir");
            }
        }

        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;
                RaisePropertyChanged("DeviceName");
            }
        }
        public string DeviceIP
        {
            get
            {
                return _deviceIP;
            }
            set
            {
                _deviceIP = value;
                RaisePropertyChanged("DeviceIP");
            }
        }

        public DataModelType ModelType
        {
            get
            {
                return _modelType;
            }
            // Only the two visibilities raise change events; ModelType itself does not notify.
            // Hidden, unlike Collapsed, keeps the layout space of the unused arrangement.
            set
            {
                _modelType = value;
                if (_modelType == 0)
                {
                    VerticalVisibility = Visibility.Visible;
                    HorizontalVisibility = Visibility.Hidden;
                }
                else
                {
                    VerticalVisibility = Visibility.Hidden;
                    HorizontalVisibility = Visibility.Visible;
                }
            }
        }

        public Visibility HorizontalVisibility
        {
            get
            {
                return _horizontalVisibility;
            }
            set
            {
                _horizontalVisibility = value;
                RaisePropertyChanged("HorizontalVisibility");
            }
        }

        public Visibility VerticalVisibility
        {
            get
            {
                return _verticalVisibility;
            }
            set
            {
                _verticalVisibility = value;
                RaisePropertyChanged("VerticalVisibility");
            }
        }
        public double GridOpacity
        {
            get
            {
                return _gridOpacity;
            }
            set
            {
                _gridOpacity = value;
                RaisePropertyChanged("GridOpacity");
            }
        }
        public WidgetViewModelBase(System.Windows.Threading.Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
        }
        /// <summary>
        /// 加载Icon,优先使用device schanWin 把icon传过来的icon.否则用默认版本icon
        /// </summary>
        public virtual void SetData(CommonData commonData)
        {
            try
            {
                // An online device is drawn at full opacity and an offline one at 0.45.
                GridOpacity = commonData.IsOnline ? 1 : 0.45;
                // The callback reloads the icon from local storage and assigns it, which raises
                // ImageUir. An exception raised after LoadDeviceIconAsync returns, such as one in
                // a callback run later, escapes this catch.
                ImageUnity.LoadDeviceIconAsync(commonData, () =>
                {
                    this.ImageUir = ImageUnity.LoadDeviceIconOnLocal(commonData);
                });
            }
            catch (Exception e)
            {
                // A null commonData is logged here, but a subclass that reads it after
                // base.SetData will still throw.
                Logger.Error("TruckManager.log", "SetData error", e);
            }
        }


        /// <summary>
        /// The next SetData call overwrites this value with the online-based opacity.
        /// </summary>
        public void SetGridOpacity(double opacity)
        {
            GridOpacity = opacity;
        }

        /// <summary>
        /// Empty by default; subclasses override it to release what they hold.
        /// </summary>
        public virtual void Dispose()
        {

        }
    }
}
