using System;
using System.Windows;
using System.Windows.Controls;
using Truck.Controls.Configuration.Interfaces;

namespace Truck.Controls.Configuration
{
    /// <summary>
    /// Layout of the main configuration view: the right panel's width (the view model's
    /// RightGridLenth) and the window size a plugin asks for in its advanced view.
    /// </summary>
    public class ResizeWindowUnity : IDisposable
    {
        /// <summary>
        /// Width kept for the device tiles left of the right panel when a plugin takes the
        /// advanced width.
        /// </summary>
        private const double TilesWidth = 220;

        private UserControl _view;

        public ResizeWindowUnity(UserControl view)
        {
            _view = view;
            SelectedDeviceGuid = string.Empty;
        }

        /// <summary>
        /// Guid of the device whose right panel is shown; only that device pushes its width.
        /// </summary>
        public string SelectedDeviceGuid { get; set; }

        /// <summary>
        /// Right panel width for the advanced view, set by UpdateWindowSize().
        /// </summary>
        public double AdvanceLeftWidth { get; private set; }

        private IConfigurationMainViewModel ViewModel
        {
            get { return _view == null ? null : _view.DataContext as IConfigurationMainViewModel; }
        }

        /// <summary>
        /// Shows the right panel with this width.
        /// </summary>
        public void SetWidth(GridLength gridLength)
        {
            var viewModel = ViewModel;
            if (viewModel != null)
            {
                viewModel.RightGridLenth = gridLength;
            }
        }

        /// <summary>
        /// Hides the right panel, or shows it again, as the main view's toggle does.
        /// </summary>
        public void ToggleRightPanel()
        {
            var viewModel = ViewModel;
            if (viewModel != null && viewModel.RightPanelCommand != null)
            {
                viewModel.RightPanelCommand.Execute(null);
            }
        }

        /// <summary>
        /// Maximises the window and takes all of the view but the tiles' column as the advanced
        /// width.
        /// </summary>
        public void UpdateWindowSize()
        {
            if (_view == null)
            {
                return;
            }
            var window = System.Windows.Window.GetWindow(_view);
            if (window != null && window.WindowState != WindowState.Maximized)
            {
                window.WindowState = WindowState.Maximized;
                window.UpdateLayout();
            }
            AdvanceLeftWidth = Math.Max(_view.ActualWidth - TilesWidth, 0);
        }

        /// <summary>
        /// Grows the window, when needed, so that the right panel can be width wide and height
        /// high, then shows the right panel with that width.
        /// </summary>
        public void UpdateWindowSize(double width, double height)
        {
            if (_view == null)
            {
                return;
            }
            var window = System.Windows.Window.GetWindow(_view);
            if (window != null && window.WindowState == WindowState.Normal)
            {
                var missingWidth = width + TilesWidth - _view.ActualWidth;
                if (missingWidth > 0)
                {
                    window.Width = Math.Min(window.ActualWidth + missingWidth, SystemParameters.WorkArea.Width);
                }
                var missingHeight = height - _view.ActualHeight;
                if (missingHeight > 0)
                {
                    window.Height = Math.Min(window.ActualHeight + missingHeight, SystemParameters.WorkArea.Height);
                }
            }
            SetWidth(new GridLength(width));
        }

        public void Dispose()
        {
            _view = null;
        }
    }
}
