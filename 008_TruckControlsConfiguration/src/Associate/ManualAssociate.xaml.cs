/*
 * Code-behind that creates the manual-association view model from the window's Close method, the
 * caller's handler and its Dispatcher, then uses it as DataContext and as the "Data" resource.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Truck.Controls.Common;
using Truck.Unity;

namespace Truck.Controls.Configuration.Associate
{
    /// <summary>
    /// ManualAssociate.xaml 的交互逻辑
    /// </summary>
    public partial class ManualAssociate
    {
        public ManualAssociate(EventHandler<List<ManualAssociateModel>> assocHandler)
        {
            var viewModel = new ManualAssociateViewModel(Close, assocHandler,Dispatcher);
            DataContext = viewModel;
            // Added before InitializeComponent so that XAML referring to the Data resource finds
            // it while loading.
            Resources.Add("Data", viewModel);
            InitializeComponent();
            Owner = Application.Current.MainWindow;
        }
    }

}
