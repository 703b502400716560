using System;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Truck.Controls.Configuration.Widget.Tools;
using Truck.Unity;
using static System.Environment;
using static System.IO.Directory;
using static System.IO.File;
using static System.IO.Path;
using static System.Linq.Enumerable;
using static System.Net.NetworkInformation.NetworkInterface;

namespace Truck.Controls.Configuration.Window
{
    /// <summary>
    /// Class DeployDiscoveryServiceViewModel.
    /// </summary>
    /// <seealso cref="ViewModelBase" />
    public class DeployDiscoveryServiceWindowViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// The integrated authentication checked
        /// </summary>
        private bool _integratedAuthenticationChecked = true;

        /// <summary>
        /// The close button enabled
        /// </summary>
        private bool _closeButtonEnabled = true;

        /// <summary>
        /// The deploy button enabled
        /// </summary>
        private bool _deployButtonEnabled = true;

        /// <summary>
        /// The ip address enabled
        /// </summary>
        private bool _ipAddressEnabled = true;

        /// <summary>
        /// The ceck box enabled
        /// </summary>
        private bool _checkBoxEnabled = true;
        /// <summary>
        /// Never read in the code shown; only the batch file name is used when launching the
        /// install.
        /// </summary>
        private const string _msiName = "DiscoveryClientSetup.exe";
        private const string _batName = "Install.bat";
        /// <summary>
        /// The status bar visibility
        /// </summary>
        private Visibility _statusBarVisibility = Visibility.Collapsed;
        /// <summary>
        /// The close action
        /// </summary>
        private readonly Action _colseAction;
        /// <summary>
        /// The status message
        /// </summary>
        private string _statusMessage;
        /// <summary>
        /// The user name
        /// </summary>
        private string _userName;
        /// <summary>
        /// The password
        /// </summary>
        private string _password;
        /// <summary>
        /// The progress value
        /// </summary>
        private int _progressValue;


        /// <summary>
        /// Gets or sets the close command.
        /// </summary>
        /// <value>The close command.</value>
        public ICommand CloseCommand { get; set; }

        /// <summary>
        /// Gets or sets the deploy command.
        /// </summary>
        /// <value>The deploy command.</value>
        public ICommand DeployCommand { get; set; }

        /// <summary>
        /// Gets or sets the ip address changed command.
        /// </summary>
        /// <value>The ip address changed command.</value>
        public ICommand IpAddressChangedCommand { get; set; }

        /// <summary>
        /// Gets or sets the dispatcher.
        /// </summary>
        /// <value>The dispatcher.</value>
        public Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [ip address has no error].
        /// </summary>
        /// <value><c>true</c> if [ip address has no error]; otherwise, <c>false</c>.</value>
        public bool IpAddressHasNoError { get; set; }

        /// <summary>
        /// Gets or sets the ip address.
        /// </summary>
        /// <value>The ip address.</value>
        public string IpAddress { get; set; }

        /// <summary>
        /// Gets the username and password enabled.
        /// </summary>
        /// <value>The username and password enabled.</value>
        public bool UsernameAndPasswordEnabled => !IntegratedAuthenticationChecked;

        /// <summary>
        /// Gets or sets the integrated authentication checked.
        /// </summary>
        /// <value>The integrated authentication checked.</value>
        public bool IntegratedAuthenticationChecked
        {
            get => _integratedAuthenticationChecked;

            set
            {
                _integratedAuthenticationChecked = value;
                RaisePropertyChanged(() => IntegratedAuthenticationChecked);
                RaisePropertyChanged(() => UsernameAndPasswordEnabled);
            }
        }

        /// <summary>
        /// Gets or sets the deploy button enabled.
        /// </summary>
        /// <value>The deploy button enabled.</value>
        public bool DeployButtonEnabled
        {
            get => _deployButtonEnabled;
            set
            {
                _deployButtonEnabled = value;
                RaisePropertyChanged(() => DeployButtonEnabled);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [close button enabled].
        /// </summary>
        /// <value><c>true</c> if [close button enabled]; otherwise, <c>false</c>.</value>
        public bool CloseButtonEnabled
        {
            get => _closeButtonEnabled;
            set
            {
                _closeButtonEnabled = value;
                RaisePropertyChanged(() => CloseButtonEnabled);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [ip address enabled].
        /// </summary>
        /// <value><c>true</c> if [ip address enabled]; otherwise, <c>false</c>.</value>
        public bool IpAddressEnabled
        {
            get => _ipAddressEnabled;
            set
            {
                _ipAddressEnabled = value;
                RaisePropertyChanged(() => IpAddressEnabled);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [check box enabled].
        /// </summary>
        /// <value><c>true</c> if [check box enabled]; otherwise, <c>false</c>.</value>
        public bool CheckBoxEnabled
        {
            get => _checkBoxEnabled;
            set
            {
                _checkBoxEnabled = value;
                RaisePropertyChanged(() => CheckBoxEnabled);
            }
        }

        /// <summary>
        /// Gets or sets the status message.
        /// </summary>
        /// <value>The status message.</value>
        public string StatusMessage
        {
            get => _statusMessage;
            set
            {
                _statusMessage = value;
                RaisePropertyChanged(() => StatusMessage);
            }
        }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName
        {
            get => _userName;
            // Unlike the other properties, this raises no change notification, so changes made in
            // code do not reach the view.
            set => _userName = value;
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        /// <summary>
        /// Gets or sets the status bar visibility.
        /// </summary>
        /// <value>The status bar visibility.</value>
        public Visibility StatusBarVisibility
        {
            get => _statusBarVisibility;
            set
            {
                _statusBarVisibility = value;
                RaisePropertyChanged(() => StatusBarVisibility);
            }
        }

        /// <summary>
        /// Gets or sets the progress value.
        /// </summary>
        /// <value>The progress value.</value>
        public int ProgressValue
        {
            get => _progressValue;
            set
            {
                _progressValue = value;
                RaisePropertyChanged(() => ProgressValue);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="DeployDiscoveryServiceWindowViewModel" /> class.
        /// </summary>
        /// <param name="colseAction">The colse action.</param>
        /// <param name="dispatcher">The dispatcher.</param>
        public DeployDiscoveryServiceWindowViewModel(Action colseAction, Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
            _colseAction = colseAction;
            InitCommand();
            InitData();
        }

        /// <summary>
        /// Initializes the command.
        /// </summary>
        private void InitCommand()
        {
            CloseCommand = new RelayCommand(() =>
            {
                if (_colseAction != null)
                {
                    _colseAction();
                }
            });

            IpAddressChangedCommand = new RelayCommand(() =>
                {
                    // Reflects the validation flag set from the view; the handler itself does no
                    // address checking.
                    DeployButtonEnabled = IpAddressHasNoError;
                }
            );

            DeployCommand = new RelayCommand<PasswordBox>((passwordBox) =>
            {
                StatusBarVisibility = Visibility.Visible;
                DeployButtonEnabled = false;
                IpAddressEnabled = false;
                CheckBoxEnabled = false;
                StatusMessage = "Deployment in progress";
                InstallDiscoveryServiceClient(passwordBox);
            });
        }

        /// <summary>
        /// Initializes the data.
        /// </summary>
        private void InitData()
        {
        }

        /// <summary>
        /// Installs the discovery service client.
        /// </summary>
        /// <param name="passwordBox">The password box.</param>
        private void InstallDiscoveryServiceClient(PasswordBox passwordBox)
        {
            var ipAddressServer = IpAddress;
            var userName = IntegratedAuthenticationChecked ? string.Empty : UserName;
            var domainName = UserDomainName;

            // The password is read from the PasswordBox passed as the command parameter rather
            // than through a binding.
            var password = passwordBox.Password;

            // Pinging
            if (!PingUnity.Instance.Ping(IpAddress, 2000))
            {
                StatusMessage = $"Timout trying to contact {ipAddressServer}";
                DeployButtonEnabled = true;
                CloseButtonEnabled = true;
                return;
            }

            // Copy the installation files on the admin$ share
            string path;
            try
            {
                path = CopyInstallationFiles(ipAddressServer, !IntegratedAuthenticationChecked, domainName,
                    userName, password);
                if (string.IsNullOrWhiteSpace(path))
                {
                    // An empty path means the admin share was not reachable.
                    StatusMessage = $"Unable to access the admin share on {ipAddressServer}";
                    DeployButtonEnabled = true;
                    IpAddressEnabled = true;
                    CheckBoxEnabled = true;
                    return;
                }
            }
            catch (UnauthorizedAccessException)
            {
                StatusMessage = "Access denied";
                return;
            }
            catch (System.IO.IOException ex)
            {
                StatusMessage = $"An error occured during the transfer of the discovery installation files : {ex.Message}";
                return;
            }

            ////Installing service
            try
            {
                LaunchBat(!IntegratedAuthenticationChecked,IpAddress, domainName, userName, password,
                path);
            }
            catch (ManagementException ex)
            {
                StatusMessage = $"WMI Error: {ex.Message}";
            }
            catch (UnauthorizedAccessException ex)
            {
                StatusMessage = $"Connection error: {ex.Message}";
            }
            catch (Exception ex)
            {
                StatusMessage = $"Exception: {ex.Message}";
            }
        }

        /// <summary>
        /// Copies the installation files.
        /// </summary>
        /// <param name="ipAddress">The ip address.</param>
        /// <param name="useImpersonation">if set to <c>true</c> [use impersonation].</param>
        /// <param name="domainName">Name of the domain.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <returns>System.String.</returns>
        private static string CopyInstallationFiles(string ipAddress, bool useImpersonation, string domainName,
            string userName, string password)
        {
            var remoteMachine = $@"\\{ipAddress}\admin$";
            // A null in a using statement is allowed and disposes nothing, so the impersonator
            // exists only when impersonation is requested and is reverted when the block ends.
            using (useImpersonation ? new Impersonator(userName, domainName, password) : null)
            {
                // Warn if distant unauthorized access
                if (!System.IO.Directory.Exists(remoteMachine))
                {
                    return string.Empty;
                }

                // Setup file remote directory                    
                var sourceFiles = GetFiles(FileUnity.DiscoveryClientPath);
                foreach (var sourceFile in sourceFiles)
                {
                    var fileName = GetFileName(sourceFile);
                    // Entries whose name resolves to blank are skipped, so the batch file and
                    // setup land flat in the share root.
                    if (string.IsNullOrWhiteSpace(fileName))
                    {
                        continue;
                    }

                    var destinationFile = Combine(remoteMachine, fileName);
                    Copy(sourceFile, destinationFile, true);
                }
            }

            return remoteMachine;
        }

        private void LaunchBat(bool userImpersonation, string ipAddress, string domainName, string userName, string password, string path)
        {
            // Taken from the local process environment, not the target machine; when non-empty the
            // ntlmdomain authority is added.
            var isInDomain = !string.IsNullOrEmpty(UserDomainName);
            var co = InitializeConnectionOptions(userImpersonation, userName, password, isInDomain);
            var scope = InitializeManagementScope(ipAddress, co);

            // Connect to the scope ROOT\\CIMV2
            scope.Connect();

            var getOptions = new ObjectGetOptions();
            var managementPath = new ManagementPath(@"Win32_Process");
            var processClass = new ManagementClass(scope, managementPath, getOptions);
            var inParameters = processClass.GetMethodParameters("Create");
            inParameters["CommandLine"] = Combine(path, _batName);
            // Win32_Process.Create starts the batch file on the target and returns without waiting
            // for it to finish; the return value reports whether the process was created.
            var outParameters = processClass.InvokeMethod("Create", inParameters, null);
            var returnValue = Convert.ToUInt32(outParameters["ReturnValue"]);
            StatusMessage = returnValue == 0
                ? "Deployment completed"
                : $"Remote process creation failed with code {returnValue}";
        }

        /// <summary>
        /// Installs the discovery service client.
        /// </summary>
        /// <param name="ipAddress">The ip address.</param>
        /// <param name="userImpersonation">if set to <c>true</c> [user impersonation].</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <param name="msipath">The msipath.</param>
        private static void InstallDiscoveryServiceClient(bool userImpersonation, string ipAddress, string userName,
            string password, string msipath)
        {
            var isInDomain = !string.IsNullOrEmpty(UserDomainName);
            var co = InitializeConnectionOptions(userImpersonation, userName, password, isInDomain);
            var scope = InitializeManagementScope(ipAddress, co);

            // Connect to the scope ROOT\\CIMV2
            scope.Connect();

            var managementPath = new ManagementPath(@"Win32_Product");
            var getOptions = new ObjectGetOptions();
            var winProductClass = new ManagementClass(scope, managementPath, getOptions);
            var inParameters = winProductClass.GetMethodParameters("Install");
            inParameters["PackageLocation"] = msipath;
            inParameters["AllUsers"] = true;
            var outParameters = winProductClass.InvokeMethod("Install", inParameters, null);
        }

        /// <summary>
        /// Only IPv4 unicast addresses of local interfaces are compared, as exact strings, so a
        /// host name or an IPv6 address never counts as local.
        /// </summary>
        private static bool IsLocalIpAddress(string ipAddress)
        {
            foreach (var networkInterface in GetAllNetworkInterfaces())
            {
                if (networkInterface.GetIPProperties().UnicastAddresses.Where(ipv4Address => ipv4Address.Address.AddressFamily.Equals(AddressFamily.InterNetwork)).Any(ipProperties => ipProperties.Address.ToString().Equals(ipAddress)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Initializes the management scope.
        /// </summary>
        /// <param name="ipAddress">The ip address.</param>
        /// <param name="co">The co.</param>
        /// <returns>ManagementScope.</returns>
        private static ManagementScope InitializeManagementScope(string ipAddress, ConnectionOptions co)
        {
            ManagementScope scope;
            if (IsLocalIpAddress(ipAddress))
            {
                // WMI rejects explicit credentials for local connections, so a local target uses
                // the local namespace.
                scope = new ManagementScope(@"\ROOT\CIMV2", co); // translates to local
            }
            else
            {
                scope = new ManagementScope(@"\\" + ipAddress + @"\root\cimv2", co)
                {
                    Options = {Impersonation = ImpersonationLevel.Impersonate}
                };
            }

            return scope;
        }

        /// <summary>
        /// Initializes the connection options.
        /// </summary>
        /// <param name="userImpersonation">if set to <c>true</c> [user impersonation].</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <param name="isInDomain">if set to <c>true</c> [is in domain].</param>
        /// <returns>ConnectionOptions.</returns>
        private static ConnectionOptions InitializeConnectionOptions(bool userImpersonation, string userName,
            string password, bool isInDomain)
        {
            var co = new ConnectionOptions
            {
                Impersonation = userImpersonation
                    ? ImpersonationLevel.Impersonate
                    : ImpersonationLevel.Delegate
            };
            if (userImpersonation)
            {
                // Explicit credentials get PacketPrivacy, so the password and the call are
                // encrypted on the wire.
                co.Authentication = AuthenticationLevel.PacketPrivacy;
                if (isInDomain)
                {
                    co.Authority = "ntlmdomain:" + UserDomainName;
                }

                co.Username = userName;
                co.Password = password;
            }

            return co;
        }
        #endregion
    }
}
