using System;
using System.Threading.Tasks;
using System.Windows;
using Truck.Controls.Configuration.PopWindow;
using Truck.Model.Configuration;
using Truck.Unity;

namespace Truck.Controls.Configuration
{
    /// <summary>
    /// Collects the error messages of one operation (a scene: wizard, association, apply all ...)
    /// into one error list window instead of one message box each. The window opens with the first
    /// message and can be closed once the scene has stopped.
    /// </summary>
    public class TruckErrorMessageUnity
    {
        public static readonly TruckErrorMessageUnity Instance = new TruckErrorMessageUnity();

        private readonly object _lock = new object();
        private ErrorMessageScene _scene = ErrorMessageScene.Nothing;
        private TruckErrorMessageViewModel _viewModel;

        private TruckErrorMessageUnity()
        {
        }

        /// <summary>
        /// True while a scene collects messages into the window. Apply All keeps its errors in its
        /// own list, so it does not count.
        /// </summary>
        public bool Check()
        {
            lock (_lock)
            {
                return _scene != ErrorMessageScene.Nothing && _scene != ErrorMessageScene.ApplyAllError;
            }
        }

        /// <summary>
        /// True while the given scene runs.
        /// </summary>
        public bool Check(ErrorMessageScene scene)
        {
            lock (_lock)
            {
                return _scene == scene;
            }
        }

        public void StartReceiveMsg(ErrorMessageScene scene)
        {
            lock (_lock)
            {
                _scene = scene;
            }
            Logger.Info("ErrorManageUnit.log", "Error Manager start: " + scene);
        }

        /// <summary>
        /// Ends the scene after milliseconds, so that late messages of the operation still reach
        /// the window; the window can be closed from then on.
        /// </summary>
        public void StopReceiveMsg(int milliseconds)
        {
            Task.Delay(milliseconds).ContinueWith(task =>
            {
                TruckErrorMessageViewModel viewModel;
                lock (_lock)
                {
                    _scene = ErrorMessageScene.Nothing;
                    viewModel = _viewModel;
                }
                if (viewModel != null && viewModel.Dispatcher != null)
                {
                    Extension.CheckBeginInvokeOnUI(viewModel.Dispatcher, () => viewModel.IsBusy = false);
                }
                Logger.Info("ErrorManageUnit.log", "Error Manager stop");
            });
        }

        /// <summary>
        /// Shows the message in the error list window, opening it when none is open.
        /// </summary>
        public void AddErrorMsg(CommonMessageModel message)
        {
            TruckErrorMessageViewModel viewModel;
            bool isNew = false;
            lock (_lock)
            {
                if (_viewModel == null)
                {
                    _viewModel = new TruckErrorMessageViewModel();
                    isNew = true;
                }
                viewModel = _viewModel;
            }
            viewModel.NotifyANewMsg(message);
            if (isNew)
            {
                Extension.CheckBeginInvokeOnUI(Application.Current.Dispatcher, () => ShowWindow(viewModel));
            }
        }

        private void ShowWindow(TruckErrorMessageViewModel viewModel)
        {
            var window = new TruckErrorMessage(viewModel);
            viewModel.Dispatcher = window.Dispatcher;
            viewModel.CloseAction = window.Close;
            viewModel.IsBusy = Check();
            window.Closed += (sender, e) =>
            {
                lock (_lock)
                {
                    if (_viewModel == viewModel)
                    {
                        _viewModel = null;
                    }
                }
                viewModel.Dispose();
            };
            viewModel.SetData();
            window.Show();
        }
    }
}
