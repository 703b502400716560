/*
 * Holds the display state of one application's row in an update-check window: its name, image
 * path, status message, download progress and the version pair being compared. The visibility
 * properties together decide which buttons show and whether the progress bar is displayed. The
 * constructor puts the row in its starting state, where only the check-for-updates button and the
 * message area are visible, progress is zero and NextVersion is null.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Truck.Unity;
using System;
using System.Windows;
using Truck.Controls.Common;

namespace Truck.Controls.Configuration.Window
{
    public class CheckUpdatesWindowModel : ViewModelBase
    {
        private string _imageSource;
        private string _application;
        private string _message;
        private Visibility _checkForUpdatesButtonVisibility;
        private Visibility _downloadButtonVisibility;
        private Visibility _cancelButtonVisibility;
        private Visibility _installButtonVisibility;
        private int _downloadProgress;
        private Visibility _progressBarVisibility;
        private Visibility _messageVisibility;
        private ApplicationToUpdate _applicationToUpdate;
        public string ImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                _imageSource = value;
                RaisePropertyChanged("ImageSource");
            }
        }
        public string Application
        {
            get
            {
                return _application;
            }
            set
            {
                _application = value;
                RaisePropertyChanged("Application");
            }
        }
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                RaisePropertyChanged("Message");
            }
        }
        public Visibility CheckForUpdatesButtonVisibility
        {
            get
            {
                return _checkForUpdatesButtonVisibility;
            }
            set
            {
                // Unlike the other setters, this one raises a notification only when the value
                // changes. Because Visible is the default value of Visibility, the constructor's
                // assignment of Visible on a fresh instance raises nothing.
                if (value != _checkForUpdatesButtonVisibility)
                {
                    _checkForUpdatesButtonVisibility = value;
                    RaisePropertyChanged("CheckForUpdatesButtonVisibility");
                }
            }
        }
        public Visibility DownloadButtonVisibility
        {
            get
            {
                return _downloadButtonVisibility;
            }
            set
            {
                _downloadButtonVisibility = value;
                RaisePropertyChanged("DownloadButtonVisibility");
            }
        }
        public Visibility CancelButtonVisibility
        {
            get
            {
                return _cancelButtonVisibility;
            }
            set
            {
                _cancelButtonVisibility = value;
                RaisePropertyChanged("CancelButtonVisibility");
            }
        }
        public Visibility InstallButtonVisibility
        {
            get
            {
                return _installButtonVisibility;
            }
            set
            {
                _installButtonVisibility = value;
                RaisePropertyChanged("InstallButtonVisibility");
            }
        }
        public ApplicationToUpdate ApplicationToUpdate
        {
            get
            {
                return _applicationToUpdate;
            }
            set
            {
                _applicationToUpdate = value;
                RaisePropertyChanged("ApplicationToUpdate");
            }
        }
        public int DownloadProgress
        {
            get
            {
                return _downloadProgress;
            }
            // No range is enforced; the value is stored exactly as given and passed on to whatever
            // binds it.
            set
            {
                _downloadProgress = value;
                RaisePropertyChanged("DownloadProgress");
            }
        }
        public Visibility ProgressBarVisibility
        {
            get
            {
                return _progressBarVisibility;
            }
            set
            {
                _progressBarVisibility = value;
                RaisePropertyChanged("ProgressBarVisibility");
            }
        }
        public Visibility MessageVisibility
        {
            get
            {
                return _messageVisibility;
            }
            set
            {
                _messageVisibility = value;
                RaisePropertyChanged("MessageVisibility");
            }
        }
        /// <summary>
        /// Plain auto-properties without change notification, so later assignments to either
        /// version are not pushed to bound controls.
        /// </summary>
        public Version CurrentVersion { get; set; }
        public Version NextVersion { get; set; }

        /// <summary>
        /// ApplicationToUpdate and CurrentVersion are stored as given, with no null check, and
        /// Message starts as an empty string rather than null.
        /// </summary>
        public CheckUpdatesWindowModel(string application, string imageSource, ApplicationToUpdate applicationToUpdate, Version currentVersion)
        {
            Application = application;
            ImageSource = imageSource;
            ApplicationToUpdate = applicationToUpdate;
            CurrentVersion = currentVersion;
            CancelButtonVisibility = Visibility.Collapsed;
            CheckForUpdatesButtonVisibility = Visibility.Visible;
            DownloadButtonVisibility = Visibility.Collapsed;
            InstallButtonVisibility = Visibility.Collapsed;
            MessageVisibility = Visibility.Visible;
            ProgressBarVisibility = Visibility.Collapsed;
            DownloadProgress = 0;
            Message = string.Empty;
            NextVersion = null;
        }
    }
}
