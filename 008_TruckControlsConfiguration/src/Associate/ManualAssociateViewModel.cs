using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Truck.Controls.Common.Widget;
using Truck.Controls.Validator;
using Truck.Model.Configuration;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Discovery;

namespace Truck.Controls.Configuration.Associate
{
    /// <summary>
    /// One row of the dialog: an offline device and the combo box to pick its discovered device.
    /// </summary>
    public class ManualAssociateRow
    {
        public CommonData OfflineData { get; set; }
        public UserControl OfflineDevice { get; set; }
        public ComboBox DeviceCombox { get; set; }
        public DeviceComboxViewModel ViewModel { get; set; }
    }

    /// <summary>
    /// Manual association: one row per offline device of the setup; OK hands the chosen pairs to
    /// the handler.
    /// </summary>
    public class ManualAssociateViewModel : ViewModelBase
    {
        private readonly Action _closeAction;
        private readonly EventHandler<List<ManualAssociateModel>> _associateHandler;
        private readonly Dispatcher _dispatcher;

        public ManualAssociateViewModel(Action closeAction, EventHandler<List<ManualAssociateModel>> associateHandler, Dispatcher dispatcher)
        {
            _closeAction = closeAction;
            _associateHandler = associateHandler;
            _dispatcher = dispatcher;
            // Cleared both here and in Close, so state from an earlier dialog does not carry into
            // this one.
            ManualAssociateHelper.Instance.Clear();
            Rows = new ObservableCollection<ManualAssociateRow>();
            foreach (var offlineData in DataCache.Instance.GetSelectsCacheData().Where(item => !item.IsOnline).ToList())
            {
                Rows.Add(CreateRow(offlineData));
            }
            // Filled once every box exists, so that the boxes see each other's picks, from a new
            // discovery: finishing a setup empties the cache.
            DataCache.Instance.ClearCacheList();
            // FillRows touches the combo boxes, so it is queued on the dialog's dispatcher. When
            // discovery does not start, the rows are filled at once from the emptied cache.
            if (!DiscoveryUnity.DisCoverToData(found => _dispatcher.BeginInvoke(new Action(FillRows)), false, true))
            {
                FillRows();
            }

            OkCommand = new RelayCommand(() =>
            {
                // Rows with no pick are skipped. So are rows whose pick has the offline device's
                // own DeviceGuid.
                var list = Rows.Where(row => row.ViewModel.SelectData != null && !row.ViewModel.SelectData.DeviceGuid.Equals(row.OfflineData.DeviceGuid))
                    .Select(row => new ManualAssociateModel { OfflineData = row.OfflineData, OnlineData = row.ViewModel.SelectData })
                    .ToList();
                // The dialog closes before the handler runs. The handler is called only when at
                // least one pair remains.
                Close();
                if (list.Count > 0 && _associateHandler != null)
                {
                    _associateHandler(this, list);
                }
            });
            CancelCommand = new RelayCommand(Close);
        }

        public ObservableCollection<ManualAssociateRow> Rows { get; private set; }

        public ICommand OkCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        private void FillRows()
        {
            foreach (var row in Rows)
            {
                row.ViewModel.AddDevice();
            }
        }

        private void Close()
        {
            ManualAssociateHelper.Instance.Clear();
            _closeAction();
        }

        private ManualAssociateRow CreateRow(CommonData offlineData)
        {
            var offlineDevice = WidgetHelper.GetWidget(offlineData);
            var offlineViewModel = (WidgetViewModelBase)offlineDevice.DataContext;
            offlineViewModel.ModelType = 0;
            offlineViewModel.SetData(offlineData);

            // Index 0 picks no device; the last item adds a device by its IP address.
            var comboBox = new ComboBox { MinWidth = 340 };
            comboBox.Items.Add(new ComboBoxItem { Content = "-" });
            var ipItem = new ComboBoxItem { Tag = "IP" };
            comboBox.Items.Add(ipItem);

            var viewModel = new DeviceComboxViewModel(offlineData, comboBox, _dispatcher);
            // Two-way, so a pick in the box sets SelectDevice, and a SelectDevice set by the view
            // model moves the box.
            comboBox.SetBinding(Selector.SelectedItemProperty, new Binding("SelectDevice") { Source = viewModel, Mode = BindingMode.TwoWay });
            // Filled after the view model exists, because the IP entry binds to it.
            ipItem.Content = CreateIPEntry(viewModel);

            return new ManualAssociateRow
            {
                OfflineData = offlineData,
                OfflineDevice = offlineDevice,
                DeviceCombox = comboBox,
                ViewModel = viewModel
            };
        }

        /// <summary>
        /// The text pushes OnlineIP on every keystroke, so the Add button's CanAdd state follows
        /// the text as it is typed.
        /// </summary>
        private static FrameworkElement CreateIPEntry(DeviceComboxViewModel viewModel)
        {
            var textBox = new TextBox { Width = 200 };
            ValidatorService.SetValidator(textBox, new RegexIPValidator { ErrorMessage = "Please enter a valid IPv4 address." });
            textBox.SetBinding(TextBox.TextProperty, new Binding("OnlineIP") { Source = viewModel, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            textBox.GotFocus += (sender, e) => viewModel.TextGotFocusCommand.Execute(e);
            textBox.TextChanged += (sender, e) => viewModel.TextChangedCommand.Execute(e);

            var button = new Button { Content = "Add", MinWidth = 60, Margin = new Thickness(4, 0, 0, 0), Command = viewModel.IPAddCommand };
            button.SetBinding(UIElement.IsEnabledProperty, new Binding("CanAdd") { Source = viewModel });

            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(textBox);
            panel.Children.Add(button);
            return panel;
        }
    }
}
