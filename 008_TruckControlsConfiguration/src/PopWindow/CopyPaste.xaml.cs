/*
 * Provides a modal dialog for choosing which configuration options to paste into a product. The
 * window's XAML must supply a CopyPasteViewModel as DataContext, and the constructor hands it the
 * window and the target product. When the list box loads, the view model asks the product's remote
 * plugin for its paste options and adds them all checked and selected. From then on it keeps each
 * item's IsChecked and the list box selection in step in both directions. OK passes the checked
 * options to the plugin's PasteConfig and closes the window, showing an error on the UI thread if
 * that call throws.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Lib;
using Truck.Controls.Common;
using Truck.Controls.Configuration.RightPanel;
using Truck.Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Truck.Controls.Configuration.PopWindow
{
    /// <summary>
    /// CopyPaste.xaml 的交互逻辑
    /// </summary>
    public partial class CopyPaste : System.Windows.Window
    {
        public CopyPaste(ProductModelBase plugin)
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();
            // The cast relies on the DataContext created by the XAML in InitializeComponent, so it
            // must follow that call. Any other DataContext type throws InvalidCastException here.
            var viewModel = (CopyPasteViewModel)this.DataContext;
            viewModel.SetView(this, plugin);
        }
        public void Showx()
        {
            this.ShowDialog();
        }
    }
   
    public class CopyPasteModel : ViewModelBase
    {
        private bool _isChecked;
        private string _pasteOption;

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }
        public string PasteOption
        {
            get
            {
                return _pasteOption;
            }
            set
            {
                _pasteOption = value;
                RaisePropertyChanged("PasteOption");
            }
        }
        public bool IsFailed { get; set; }
    }

    public class CopyPasteViewModel : ViewModelBase
    {
        private ObservableCollection<CopyPasteModel> _modelList = new ObservableCollection<CopyPasteModel>();
        /// <summary>
        /// Holds the first list box reported by ListBoxLoadedCommand; the two check box commands do
        /// nothing until it is set.
        /// </summary>
        private ListBox _listBox = null;
        private const string LogFile = "CopyPasteViewModel";

        #region [Constructor]

        public CopyPasteViewModel()
        {
            InitCommand();
        }

        #endregion
        #region [Property]

        public ProductModelBase ProductModelBase
        {
            get;
            set;
        }

        public ICommand OKCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand SelectionChangedCommand { get; set; }
        public ICommand ListBoxLoadedCommand { get; set; }
        public ICommand UncheckedBoxCommand { get; set; }
        public ICommand CheckedBoxCommand { get; set; }

        

        public ObservableCollection<CopyPasteModel> ModelList
        {
            get
            {
                return _modelList;
            }
            set
            {
                _modelList = value;
                RaisePropertyChanged("ModelList");
            }
        }

        public CopyPaste View { get; set; }

        public void SetView(CopyPaste view, ProductModelBase plugin)
        {
            View = view;
            ProductModelBase = plugin;
        }

        #endregion

        #region [Method]

        private void InitCommand()
        {
            OKCommand = new RelayCommand(() =>
            {
                try
                {
                    var list = new Collection<string>();
                    if (ProductModelBase != null)
                    {
                        // Options are sent in ModelList order, which is the order GetPasteOptions
                        // returned them. If ProductModelBase is null nothing is sent, but the
                        // window still closes.
                        foreach (var model in ModelList)
                        {
                            if (model.IsChecked)
                            {
                                list.Add(model.PasteOption);
                            }
                        }
                        ProductModelBase.Plugin.RemotePlugin.PasteConfig(list);
                    }
                   
                }
                catch (Exception ex)
                {
                    Logger.Error(LogFile, ex.Message);
                    // The error box is posted to the UI dispatcher because a message box has to be
                    // shown on the UI thread.
                    Extension.CheckBeginInvokeOnUI(DispatcherHelper.UIDispatcher, () =>
                    {
                        MessageBoxManager.ShowError(ex.Message);
                    });
                }
                // Runs after the try/catch, so the dialog closes whether the paste succeeded or
                // failed.
                if (View != null)
                {
                    View.Close();
                }
            });

            CancelCommand = new RelayCommand<CheckErrorModel>(x =>
            {
                if (View != null)
                {
                    View.Close();
                }
            });

            ListBoxLoadedCommand = new RelayCommand<ListBox>((ListBox obj) =>
            {
                if (_listBox == null)
                { 
                   _listBox = obj;
                }
                try
                {
                    if (ProductModelBase != null)
                    {
                        // Each invocation appends the returned options to ModelList without
                        // clearing it. Every new item starts checked and selected, so by default
                        // all options are pasted.
                        foreach (var t in ProductModelBase.Plugin.RemotePlugin.GetPasteOptions())
                        {
                            var temp = new CopyPasteModel{ IsChecked = true,PasteOption = t};
                            ModelList.Add(temp);
                            if (_listBox != null)
                            {
                                _listBox.SelectedItems.Add(temp);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                     Logger.Error(LogFile, ex.Message);
                }
            });

            // Selection drives the check state: items entering the selection become checked and
            // items leaving it become unchecked. This also covers clicks on the list rows rather
            // than on the check boxes.
            SelectionChangedCommand = new RelayCommand<SelectionChangedEventArgs>((SelectionChangedEventArgs obj) =>
            {
                foreach (CopyPasteModel addedItem in obj.AddedItems)
                {
                    addedItem.IsChecked = true;
                }
                foreach (CopyPasteModel removedItem in obj.RemovedItems)
                {
                    removedItem.IsChecked = false;
                }
            });

            // Check box changes are mirrored into the list box selection, whose SelectionChanged
            // then sets IsChecked to the same value, so the two stay in agreement.
            UncheckedBoxCommand = new RelayCommand<CopyPasteModel>((CopyPasteModel obj) =>
            {
                if (_listBox == null)
                {
                    return;
                }
                _listBox.SelectedItems.Remove(obj);
            });

             CheckedBoxCommand = new RelayCommand<CopyPasteModel>((CopyPasteModel obj) =>
            {
                if (_listBox == null)
                {
                    return;
                }
                _listBox.SelectedItems.Add(obj);
            });
        }

       
        #endregion
    }
}
