/*
 * Backs one device tile in the configuration screen and keeps its display properties in step with
 * a CommonData record held in WidgetData, whose setter re-runs SetData to refresh name, serial,
 * icon, opacity and NIC cards. Register installs callbacks on RightPanelViewModel, so
 * RightPanelViewModel must be set before it is called; Dispatcher must be set before those
 * callbacks fire. SetIsOnline and SetVisibleOrHidden forward state changes to each product's
 * remote plugin, and lastState stops repeated online or offline switches. Associate swaps offline
 * data for online data on a worker thread. It exports configs of products whose type or version
 * changed into a temp folder, replaces the cache entry, and carries over user edits. It then
 * reloads plugins and imports the exported files, or leaves that to
 * RightPanelViewModel.AssociateHandle when a plugin file is missing locally.
 */
using GalaSoft.MvvmLight;
using Microsoft.Practices.ObjectBuilder2;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Truck.Controls.Configuration.RightPanel;
using Truck.Controls.Configuration.RightPanel.Model;
using Truck.Host;
using Truck.Model.Configuration;
using Truck.Themes;
using Truck.Unity;
using Truck.Unity.Configuration.Data;
using Truck.Unity.Configuration.Lib;
using System.Windows.Media;
using static Truck.Unity.Configuration.Lib.ExceptionMessageUnity;

namespace Truck.Controls.Configuration.Widget
{
	public abstract class WidgetViewModelBase : ViewModelBase, IDisposable
	{
		#region events and delegate

		/// <summary>
		/// Last online or offline transition sent to the plugins. SetIsOnline compares against it
		/// to skip duplicates, and SetData resets it from WidgetData.IsOnline.
		/// </summary>
		public DeviceStatus lastState;

		/// <summary>
		/// Used to marshal work back to the UI thread from panel callbacks, plugin error handling
		/// and the association task.
		/// </summary>
		public Dispatcher Dispatcher { get; set; }

		/// <summary>
		/// Raised on the UI thread with the new WidgetData once an association has swapped the
		/// data; Dispose clears it.
		/// </summary>
		public EventHandler<CommonData> AssociateHandler { get; set; }

		/// <summary>
		/// Raised on the UI thread with true when the panel reports a non-blank error message,
		/// false otherwise.
		/// </summary>
		public EventHandler<bool> ErrorStateChanged;

		/// <summary>
		/// Shared object that holds the selected device guid and the panel width; this class moves
		/// SelectedDeviceGuid when the device is shown or re-associated.
		/// </summary>
		protected ResizeWindowUnity ResizeWindowUnity;

		#endregion
		public WidgetViewModelBase(ResizeWindowUnity resizeWindowUnity)
		{
			ResizeWindowUnity = resizeWindowUnity;
		}

		protected virtual void OnAssociateNotifyEvent(CommonData e)
		{
			// Reading the delegate once into a local means the null check and the call use the
			// same value even if the property is reassigned in between.
			EventHandler<CommonData> handler = AssociateHandler;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Each assignment below replaces any delegate already on RightPanelViewModel rather than
		/// adding to it.
		/// </summary>
		public void Register()
		{
			RightPanelViewModel.NotifyBusy = rightPanel_NotifyBusy;
			RightPanelViewModel.UpdateIcon = (sender, state) =>
			{
				// Example: DataChanged true with an empty ErrorMessage shows the modified icon and
				// hides the error icon. Any non-blank message hides the modified icon even when
				// data changed, so the error takes precedence.
				bool hasError = !string.IsNullOrWhiteSpace(state.ErrorMessage);
				ShowModifiedIcon = (state.DataChanged && !hasError) ? Visibility.Visible : Visibility.Hidden;
				ShowErrorIcon = hasError ? Visibility.Visible : Visibility.Hidden;
				ToolTipErrorMessage = hasError ? string.Format("The configuration check has detected errors in the infrastructure settings for this device : \n{0}\nThis(these) issue(s) prevent(s) the configuration to be applied.", state.ErrorMessage) : string.Empty;

				// Only the event raise is marshaled; the icon and tooltip properties above are set
				// on whatever thread the panel calls from.
				if (ErrorStateChanged != null)
				{
					Dispatcher.CheckBeginInvokeOnUI(() =>
					{
						ErrorStateChanged(this, hasError);
					});
				}
				// DataModifyCache tracks widgets with unsaved changes, so adding on change and
				// removing otherwise keeps it matching the panel's state.
				if (state.DataChanged)
				{
					DataModifyCache.Instance.AddData(WidgetData);
				}
				else
				{
					DataModifyCache.Instance.RemoveData(WidgetData);
				}
			};

			RightPanelViewModel.UpdateData = (sender, args) =>
			{
				// Prefers the edited host name so a pending rename shows on the tile before it is
				// applied.
				DeviceName = WidgetData.ModifyData == null ? WidgetData.HostName : WidgetData.ModifyData.HostName;
				SetCards();
			};

			RightPanelViewModel.CallBackEventHandler = (sender, data) =>
			{
				// if load config data is changed, then is not online
				if (data.IsLoadConfigData)
				{
					data.IsOnline = false;
				}

				// SetData rebuilds the Cards ObservableCollection and raises property changes, so
				// it is queued on the UI thread.
				Dispatcher.CheckBeginInvokeOnUI(SetData);
			};
		}

		/// <summary>
		/// Synchronized takes a lock on this instance for the whole method, so SetHook and
		/// SetVisibleOrHidden never interleave for the same widget.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void SetHook()
		{
			RightPanelViewModel.RegisterMouseWheelAction();
			// The same copy flag goes to both the panel and the tile so their paste menus agree.
			RightPanelViewModel.CanPaste = SaveConfigUnity.HadCopy;
			CanPaste = SaveConfigUnity.HadCopy;
			ResizeWindowUnity.SetWidth(RightPanelViewModel.GridLength);
		}

		/// <summary>
		/// Runs plugin calls synchronously on the caller's thread and skips products with no Plugin
		/// or RemotePlugin. A failing plugin is logged and handed to DealWithPluginExceptionAction,
		/// and the loop moves on to the next product.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void SetVisibleOrHidden(bool isVisible)
		{
			foreach (
				var pro in
					WidgetData.Products)
			{
				if (pro.Plugin != null && pro.Plugin.RemotePlugin != null)
				{
					if (isVisible)
					{
						try
						{
							// The selected device is updated only when showing; hiding leaves
							// SelectedDeviceGuid unchanged.
							ResizeWindowUnity.SelectedDeviceGuid = WidgetData.DeviceGuid;
							Logger.Info("TruckManager.log", string.Format("Begin call OnConfigurationPanelVisible on device host name {0} product type {1},IP {2} SubNetMask {3} ", WidgetData.HostName, pro.ProductType, WidgetData.SourceNicDto.IPAddress, WidgetData.SourceNicDto.SubNetMask));
							pro.Plugin.RemotePlugin.OnConfigurationPanelVisible();
							Logger.Info("TruckManager.log", string.Format("Complete call OnConfigurationPanelVisible  on device host name {0} product type {1} ,", WidgetData.HostName, pro.ProductType));
						}
						catch (Exception ex)
						{
							Logger.Info("TruckManager.log", string.Format("Plugin: {0}. OnConfigurationPanelVisible error", WidgetData.HostName), ex);
							DealWithPluginExceptionAction.Invoke(Dispatcher, WidgetData, ex, "OnConfigurationPanelVisible");
						}
					}
					else
					{
						try
						{
							Logger.Info("TruckManager.log",
								string.Format(
									"Begin call OnConfigurationPanelHidden on device host name {0} product type {1},IP {2} SubNetMask {3} ",
									WidgetData.HostName, pro.ProductType, WidgetData.SourceNicDto.IPAddress,
									WidgetData.SourceNicDto.SubNetMask));
							pro.Plugin.RemotePlugin.OnConfigurationPanelHidden();
							Logger.Info("TruckManager.log",
								string.Format("Complete call OnConfigurationPanelHidden  on device host name {0} product type {1} ,", WidgetData.HostName, pro.ProductType));
						}
						catch (Exception ex)
						{
							Logger.Info("TruckManager.log", string.Format("Plugin: {0}. OnConfigurationPanelHidden error", WidgetData.HostName), ex);
							DealWithPluginExceptionAction.Invoke(Dispatcher, WidgetData, ex, "OnConfigurationPanelHidden");
						}
					}
				}
			}
		}

		/// <summary>
		/// Called from the WidgetData setter, so assigning WidgetData must happen on the UI thread.
		/// The icon loads asynchronously, and its callback reads the local copy into
		/// DeviceImageUrl.
		/// </summary>
		public virtual void SetData()
		{
			ImageUnity.LoadDeviceIconAsync(WidgetData, () =>
			{
				DeviceImageUrl = ImageUnity.LoadDeviceIconOnLocal(WidgetData);
			});

			// Online data sets AlreadyOnLine, so a following SetIsOnline does not resend
			// SwitchToOnlineMode. Offline data sets NotSet, so the next offline SetIsOnline still
			// sends SwitchToOfflineMode once.
			lastState = WidgetData.IsOnline ? DeviceStatus.AlreadyOnLine : DeviceStatus.NotSet;
			// Offline tiles are drawn at 45% opacity, and only offline tiles offer the associate
			// menu.
			GridOpacity = WidgetData.IsOnline ? 1d : 0.45d;
			IsViewAssociate = WidgetData.IsOnline ? Visibility.Collapsed : Visibility.Visible;
			DeviceName = WidgetData.ModifyData == null ? WidgetData.HostName : WidgetData.ModifyData.HostName;
			SerialNumber = WidgetData.SerialNumber;
			SetCards();
		}

		public virtual FrameworkElement InitViewPanel()
		{
			// The base class provides no view; derived widgets override this to build one.
			return null;
		}

		public virtual void InitProduct()
		{
			// Products are initialized only while the panel list is empty; a filled list is left
			// as is.
			if (RightPanelViewModel.Products.Count <= 0)
				RightPanelViewModel.InitProduct();
		}

		public virtual void AddEventHandler()
		{
			// Both handlers are attached with +=. A true result enables the associate menu and
			// clears the tooltip; false disables it and shows the license text.
			XSecureUnity.instance.KeyValidateEvt += (b) => { AssociateMenuEdable = b; };
			XSecureUnity.instance.KeyValidateEvt += (b) => { AssociateMenuTooltip = b ? null : "license \"Connected\" is requested"; };
			XSecureUnity.instance.CheckLicense();
		}


		private bool _isBusy;
		public bool IsBusy
		{
			get { return _isBusy; }
			set
			{
				_isBusy = value;
				RaisePropertyChanged("IsBusy");
			}
		}
		#region Properties
		private string _AssociateMenuTooltip;
		public string AssociateMenuTooltip
		{
			get
			{
				return _AssociateMenuTooltip;
			}
			set
			{
				_AssociateMenuTooltip = value;
				RaisePropertyChanged("AssociateMenuTooltip");
			}
		}

		private bool _associateMenuEdbale;
		public bool AssociateMenuEdable
		{
			get { return _associateMenuEdbale; }
			set
			{
				_associateMenuEdbale = value;
				RaisePropertyChanged("AssociateMenuEdable");
			}
		}

		/// <summary>
		/// if configuration is not correct, then set visible
		/// </summary>
		private Visibility _showErrorIcon;
		public Visibility ShowErrorIcon
		{
			get { return _showErrorIcon; }
			set
			{
				_showErrorIcon = value;
				RaisePropertyChanged("ShowErrorIcon");
			}
		}

		/// <summary>
		/// when modified some thing, then set visible
		/// </summary>
		private Visibility _showModifiedIcon = Visibility.Hidden;
		public Visibility ShowModifiedIcon
		{
			get { return _showModifiedIcon; }
			set
			{
				_showModifiedIcon = value;
				RaisePropertyChanged("ShowModifiedIcon");
			}
		}

		private WidgetState _widgetState;
		public WidgetState StateOfWidget
		{
			get { return _widgetState; }
			set
			{
				_widgetState = value;
				RaisePropertyChanged("StateOfWidget");
			}
		}

		private Visibility _isViewAssociate;
		public Visibility IsViewAssociate
		{
			get { return _isViewAssociate; }
			set
			{
				_isViewAssociate = value;
				// The right menu shows when either of its items shows. Example: associate
				// Collapsed and copy-paste Visible gives right menu Visible. Both setters
				// recompute it, so the order of assignment does not matter.
				if (IsViewAssociate == Visibility.Visible || IsViewCopyPaste == Visibility.Visible)
				{
					IsViewRightMenu = Visibility.Visible;
				}
				else
					IsViewRightMenu = Visibility.Collapsed;
				RaisePropertyChanged("IsViewAssociate");
			}
		}
		/// <summary>
		/// The field starts at the default Visibility value, Visible, so the right menu stays
		/// visible until IsViewCopyPaste is set otherwise.
		/// </summary>
		private Visibility _isViewCopyPaste;
		public Visibility IsViewCopyPaste
		{
			get { return _isViewCopyPaste; }
			set
			{
				_isViewCopyPaste = value;
				if (IsViewAssociate == Visibility.Visible || IsViewCopyPaste == Visibility.Visible)
				{
					IsViewRightMenu = Visibility.Visible;
				}
				else
					IsViewRightMenu = Visibility.Collapsed;
				RaisePropertyChanged("IsViewCopyPaste");
			}
		}
		private Visibility _isViewRightMenu;
		public Visibility IsViewRightMenu
		{
			get { return _isViewRightMenu; }
			set
			{
				_isViewRightMenu = value;
				RaisePropertyChanged("IsViewRightMenu");
			}
		}

		private double _gridOpacity;
		public double GridOpacity
		{
			get { return _gridOpacity; }
			set
			{
				_gridOpacity = value;
				RaisePropertyChanged("GridOpacity");
			}
		}

		private CommonData _widgetData;
		public CommonData WidgetData
		{
			get { return _widgetData; }
			set
			{
				// Raises no change notification of its own; SetData refreshes every derived
				// property instead. A null value fails once SetData dereferences it.
				_widgetData = value;
				SetData();
			}
		}

		/// <summary>
		/// SetCards clears and refills this collection in place, so bindings see the change without
		/// the setter being called.
		/// </summary>
		private ObservableCollection<Card> _cards = new ObservableCollection<Card>();
		public ObservableCollection<Card> Cards
		{
			get { return _cards; }
			set
			{
				_cards = value;
				RaisePropertyChanged("Cards");
			}
		}

		private string _deviceName;
		public string DeviceName
		{
			get { return _deviceName; }
			set
			{
				_deviceName = value;
				RaisePropertyChanged("DeviceName");
			}
		}

		private string _serialNumber;
		public string SerialNumber
		{
			get { return _serialNumber; }
			set
			{
				_serialNumber = value;
				RaisePropertyChanged("SerialNumber");
			}
		}

		private bool _canPaste;
		public bool CanPaste
		{
			get { return _canPaste; }
			set
			{
				_canPaste = value;
				RaisePropertyChanged("CanPaste");
			}
		}

		private ImageSource _deviceImageUrl;
		public ImageSource DeviceImageUrl
		{
			get { return _deviceImageUrl; }
			set
			{
				_deviceImageUrl = value;
				RaisePropertyChanged("DeviceImageUrl");
			}
		}

		public RightPanelViewModelBase RightPanelViewModel { get; set; }

		private string _toolTipErrorMessage;
		public string ToolTipErrorMessage
		{
			get
			{
				return _toolTipErrorMessage;
			}
			set
			{
				_toolTipErrorMessage = value;
				RaisePropertyChanged("ToolTipErrorMessage");
			}
		}
		#endregion


		public virtual void UpdateWidgetStatus()
		{
		}

		/// <summary>
		/// Folder of exported .cnf files shared between AssociateHandle and the deferred
		/// AssociateAfterChangeIp; each AssociateHandle call replaces it with a new folder.
		/// </summary>
		string _tempDir;

		public virtual void rightPanel_NotifyBusy(object sender, bool e)
		{
		}

		public virtual void SetIsOnline()
		{
			GridOpacity = WidgetData.IsOnline ? 1d : 0.45d;
			IsViewAssociate = WidgetData.IsOnline ? Visibility.Collapsed : Visibility.Visible;
			Logger.Info("TruckManager.log", string.Format("SetIsOnline: state [{0}] on device host name {1}", WidgetData.IsOnline, WidgetData.HostName));
			RightPanelViewModel.Products.ForEach(item => item.EnableMenu = WidgetData.IsOnline);
			// Offline path: load-config and manual-source devices never receive
			// SwitchToOfflineMode.
			if (!WidgetData.IsOnline)
			{
				if (WidgetData.IsLoadConfigData || WidgetData.DeviceSourceType == DeviceSourceType.Manual)
				{
					return;
				}
				// avoid dulplicate plugin reply ResetOnlineStatus OnLine
				if (DeviceStatus.AlreadyOnOffline == lastState)
				{
					return;
				}
				// lastState is set before the task starts, so a second call arriving while plugins
				// are still switching returns early.
				lastState = DeviceStatus.AlreadyOnOffline;

				// Plugin switches run on the thread pool so the UI is not blocked. Each product's
				// exception is logged and passed on, and the loop continues.
				Task.Factory.StartNew(() =>
				{
					foreach (var pro in WidgetData.Products)
					{
						if (pro.Plugin != null)
						{
							Logger.Info("TruckManager.log",
								string.Format("call switchToOfflineMode on device host name {0} product type {1} ",
									_widgetData.HostName, pro.ProductType));
							try
							{
								pro.Plugin.RemotePlugin.SwitchToOfflineMode();
							}
							catch (Exception ex)
							{
								Logger.Error("TruckManager.log", "SwitchToOfflineMode error", ex);
								Truck.Unity.Configuration.Lib.ExceptionMessageUnity.DealWithPluginExceptionAction.Invoke(Dispatcher, WidgetData, ex, "SwitchToOfflineMode");
							}
						}
					}
				});
				return;
			}
			if (DeviceStatus.AlreadyOnLine == lastState)
			{
				return;
			}
			// Products failing the check below are skipped silently, yet lastState already says
			// online, so they are not retried until lastState changes.
			lastState = DeviceStatus.AlreadyOnLine;
			Task.Factory.StartNew(() =>
			{
				foreach (var pro in WidgetData.Products)
				{
					if (pro.Plugin != null && pro.Plugin.RemotePlugin != null && WidgetData.SourceNicDto != null && !string.IsNullOrEmpty(WidgetData.SourceNicDto.IPAddress) && !WidgetData.IsLoadConfigData)
					{
						try
						{
							Logger.Info("TruckManager.log", string.Format("Product start to switchToOnline hostname:{0} product type:{1},IP {2},subNetMastk {3}", _widgetData.HostName, pro.ProductType, WidgetData.SourceNicDto.IPAddress.ToStringIP(), WidgetData.SourceNicDto.SubNetMask.ToStringIP()));
							// IP and mask pass through ToStringIP and then IPAddress.Parse. A
							// value Parse rejects throws, and the catch below handles it like a
							// plugin error.
							pro.Plugin.RemotePlugin.SwitchToOnlineMode(System.Net.IPAddress.Parse(WidgetData.SourceNicDto.IPAddress.ToStringIP()), System.Net.IPAddress.Parse(WidgetData.SourceNicDto.SubNetMask.ToStringIP()));
						}
						catch (Exception ex)
						{
							Logger.Error("TruckManager.log", "SwitchToOnlineMode error", ex);
							Truck.Unity.Configuration.Lib.ExceptionMessageUnity.DealWithPluginExceptionAction.Invoke(Dispatcher, WidgetData, ex, "SwitchToOnlineMode");
						}
					}
				}
			});
		}

		/// <summary>
		/// Builds one card per NIC, taking the edited copy in ModifyData when present. The IP is
		/// shown only for infrastructure-loaded data, and a blank friendly name becomes "Card".
		/// Cards.Clear runs outside the try, so an exception leaves only the cards added before it.
		/// </summary>
		public virtual void SetCards()
		{
			Cards.Clear();
			try
			{
				CommonData tempData = WidgetData;
				if (WidgetData.ModifyData != null)
				{
					tempData = WidgetData.ModifyData;
				}
				foreach (var nic in tempData.HostNicDtos)
				{
					Cards.Add(new Card
					{
						FriendlyName = String.IsNullOrEmpty(nic.FriendlyName) ? "Card" : nic.FriendlyName,
						IP = tempData.IsLoadInfrastructureData ? nic.IPAddress : string.Empty,
						mac = String.IsNullOrEmpty(nic.MACAddress) ? string.Empty : nic.MACAddress
					});
				}
			}
			catch (Exception ex)
			{
				Logger.Error("TruckManager.log", "add cards display error", ex);
			}
		}

		#region Associate
		/// <summary>
		/// Uses asynchronous methods to achieve associated.
		/// </summary>
		/// <param name="onlineData"></param>
		/// <param name="finishAction"></param>
		public void Associate(CommonData onlineData, Action finishAction = null)
		{
			// A null argument returns at once without running finishAction.
			if (onlineData == null)
			{
				return;
			}
			Task.Factory.StartNew(() =>
			{
				Logger.Info("Associate.log", string.Format("Associate start. host: {0}", onlineData.HostName));
				// when retry, there is not need to call finishAction
				bool isReTry = AssociateHandle(onlineData, finishAction);
				Logger.Info("Associate.log", isReTry ? string.Format("Waiting retry to associate. host: {0}", WidgetData.HostName) : string.Format("Associate end. host: {0}", WidgetData.HostName));
			});
		}

		/// <summary>
		/// Associate handle logic.  Re-use the class slave properties.
		/// </summary>
		/// <param name="onlineData"></param>
		/// <param name="finishAction"></param>
		/// <returns>Need retry or not.</returns>
		private bool AssociateHandle(CommonData onlineData, Action finishAction)
		{
			// Becomes true only when the download fails and some product's plugin file is also
			// absent locally. A failed download with all files present proceeds as a success.
			bool isNeedReTry = false;

			// 1) download plugin
			if (!FtpClientHelper.Instance.DownloadPlugin(onlineData))
			{
				Logger.Info("Associate.log", string.Format("download plugin failed. host: {0}", onlineData.HostName));
				// check all plugins exist
				onlineData.Products.ForEach(item =>
				{
					if (!FileUnity.ExistFile(item.ProductType, item.ProductVersion).Item1)
					{
						Logger.Info("Associate.log", string.Format("plugin is not available in local, will retry to download plugin. host: {0}, product: {1}", onlineData.HostName, item.ProductType));
						isNeedReTry = true;
					}
				});
			}
			else
			{
				Logger.Info("Associate.log", string.Format("download plugin sucesss. host: {0}", WidgetData.HostName));
			}

			// 2) enventualy get config data from client
			_tempDir = GetTempDir(WidgetData);
			string oldGuid = WidgetData.DeviceGuid;
			// The online record inherits the widget's UniqueGuid, and the selection moves to its
			// DeviceGuid if this widget was selected.
			onlineData.UniqueGuid = WidgetData.UniqueGuid;
			if (ResizeWindowUnity.SelectedDeviceGuid == oldGuid)
			{
				ResizeWindowUnity.SelectedDeviceGuid = onlineData.DeviceGuid;
			}
			// True if any current product has a same-type, same-version match online. Example:
			// offline A v1 and B v1 against online A v1 and B v2 gives true; only B is exported
			// and its plugin disposed.
			bool isSameversion = false;
			WidgetData.Products.ForEach(product =>
			{
				// Because of the devicesource may be different, isSameversion may be not correct.
				if (!onlineData.Products.Any(item => item.ProductType.Equals(product.ProductType) && item.ProductVersion.Equals(product.ProductVersion)))
				{
					// Exporting before Dispose keeps B's configuration so it can be imported into
					// the newly loaded plugin later.
					ExportPluginData(product, _tempDir, WidgetData.HostName);
					// Blocked to Dispose plugin
					// case 1:  plugin load configuration fails, throw exception, plugin not be disposed due to not be loaded completely
					// case 2:  plugin is not load configuration, and when call Dispose, itself code has error, throw exception, plugin not be disposed.
					if (product.Plugin != null)
					{
						Logger.Info("Associate.log", string.Format("Dispose plugin in DataCache. hostName: {0}, product: {1}", WidgetData.HostName, product.ProductType));
						product.Plugin.Dispose(false, true);
					}
					product.Plugin = null;
				}
				else
				{
					isSameversion = true;
				}
			});

			// The view panel moves to the online record, and is detached from the old one only
			// after the cache replacement.
			onlineData.ViewPanel = WidgetData.ViewPanel;
			DataCache.Instance.Replace(onlineData, WidgetData, isSameversion);
			WidgetData.ViewPanel = null;
			WizardDataCache.Instance.RemoveWizardOfflineData(WidgetData.DeviceGuid);

			if (WidgetData.ModifyData != null)
			{
				onlineData.ModifyData = null;
				// The edit copy is rebuilt from the online data, then only fields the panel marks
				// IsModify are copied from the old edits.
				onlineData.ModifyData = onlineData.Clone(false);
				if (RightPanelViewModel.HostName.IsModify)
				{
					onlineData.ModifyData.HostName = WidgetData.ModifyData.HostName;
				}
				// NICs are paired by index and the loop stops where the online list is shorter.
				// Example: 3 offline and 2 online NICs compares indices 0 and 1 only. NicList must
				// have an entry for each index visited.
				for (int i = 0; i < WidgetData.ModifyData.HostNicDtos.Count; i++)
				{
					if (onlineData.ModifyData.HostNicDtos.Count < i + 1)
					{
						break;
					}
					var onlineNic = onlineData.ModifyData.HostNicDtos[i];
					var offlineNic = WidgetData.ModifyData.HostNicDtos[i];
					if (RightPanelViewModel.NicList[i].EthernetSelected.IPAddress.IsModify)
					{
						onlineNic.IPAddress = offlineNic.IPAddress;
					}
					if (RightPanelViewModel.NicList[i].EthernetSelected.SubnetMask.IsModify)
					{
						onlineNic.SubNetMask = offlineNic.SubNetMask;
					}
					if (RightPanelViewModel.NicList[i].EthernetSelected.GatewayMask.IsModify)
					{
						onlineNic.DefaultGateway = offlineNic.DefaultGateway;
					}
				}
			}

			// Invoke blocks this worker thread until the UI thread assigns the data and runs
			// SetData, so every later WidgetData read here sees onlineData.
			Dispatcher.Invoke(() =>
			{
				WidgetData = onlineData;
			});
			WizardDataCache.Instance.AddWizardDeviceData(WidgetData);
			Logger.Info("Associate.log", string.Format("isNeedReTry: {0}. hostName: {1}", isNeedReTry, WidgetData.HostName));
			if (!isNeedReTry)
			{
				// Each loaded plugin imports the .cnf exported for its product type; products with
				// no exported file import nothing. The folder is removed afterwards.
				LoadPluginUnity.LoadPlugin(WidgetData, (plugin, product) =>
				{
					if (plugin != null)
					{
						try
						{
							Logger.Info("Associate.log", string.Format("ImportPluginData, productname {0}. hostName: {1}", product.ProductType, WidgetData.HostName));
							ImportPluginData(product, WidgetData.HostName, _tempDir);
						}
						catch (Exception ex)
						{
							Logger.Error("Associate.log", "ImportConfigFile error", ex);
						}
					}
				});

				Directory.Delete(_tempDir, true);
			}
			else
			{
				// On retry the panel keeps this handler. When the panel raises it,
				// AssociateAfterChangeIp runs on a task and reuses _tempDir, which stays on disk
				// until then.
				RightPanelViewModel.AssociateHandle = (sender, args) =>
				{
					Task.Factory.StartNew(AssociateAfterChangeIp);
				};
			}
			WidgetData.InintRightPanelType = InintRightPanelType.Association;
			// InitData and the associate notification are queued on the UI thread in that order;
			// finishAction runs on this worker thread.
			Dispatcher.CheckBeginInvokeOnUI(() =>
			{
				RightPanelViewModel.InitData(WidgetData);
			});
			Dispatcher.CheckBeginInvokeOnUI(() => { OnAssociateNotifyEvent(WidgetData); });
			if (finishAction != null)
			{
				finishAction();
			}
			return isNeedReTry;
		}

		/// <summary>
		/// Retry path for an association whose plugin download failed. It reuses _tempDir from
		/// AssociateHandle, so the exported files must still exist. AssociateHandle is cleared only
		/// after a download succeeds, which means a failed retry leaves it set for the next
		/// attempt.
		/// </summary>
		private void AssociateAfterChangeIp()
		{
			Logger.Info("Associate.log", string.Format("[changed ip]Associate device by AssociateHandle. hostName: {0}", WidgetData.HostName));
			bool isReTry = false;
			// 1) download plugin
			if (!FtpClientHelper.Instance.DownloadPlugin(WidgetData))
			{
				Logger.Info("Associate.log", string.Format("[changed ip]download plugin failed. host: {0}", WidgetData.HostName));
				// check all plugins exist
				WidgetData.Products.ForEach(item =>
				{
					if (!FileUnity.ExistFile(item.ProductType, item.ProductVersion).Item1)
					{
						Logger.Info("Associate.log", string.Format("[changed ip]plugin is not available in local, will retry to download plugin. host: {0}, product: {1}", WidgetData.HostName, item.ProductType));
						isReTry = true;
					}
				});
			}
			else
			{
				Logger.Info("Associate.log", string.Format("[changed ip]download plugin sucesss. host: {0}", WidgetData.HostName));
				RightPanelViewModel.AssociateHandle = null;
			}

			Logger.Info("Associate.log", string.Format("[changed ip]isReTry: {0}. hostName: {1}", isReTry, WidgetData.HostName));
			if (!isReTry)
			{
				LoadPluginUnity.LoadPlugin(WidgetData, (plugin, product) =>
				{
					if (plugin != null)
					{
						try
						{
							Logger.Info("Associate.log", string.Format("[changed ip]ImportPluginData, productname {0}. hostName: {1}", product.ProductType, WidgetData.HostName));
							ImportPluginData(product, WidgetData.HostName, _tempDir);
						}
						catch (Exception ex)
						{
							Logger.Error("Associate.log", "[changed ip]ImportConfigFile error", ex);
						}
					}

				});

				// The panel's product list is rebuilt on the UI thread only after plugins have
				// loaded and imported.
				Dispatcher.CheckBeginInvokeOnUI(() => { RightPanelViewModel.InitProduct(); });

				Directory.Delete(_tempDir, true);
				Logger.Info("Associate.log", string.Format("Associate end. host: {0}", WidgetData.HostName));
			}



		}
		#endregion

		/// <summary>
		/// Writes ProductType.cnf into the temp folder. A plugin exception is passed to the
		/// handler, and whether the file exists then decides the log. A missing file means the
		/// later import skips this product.
		/// </summary>
		private void ExportPluginData(Product product, string tempDir, string hostName)
		{
			if (product.Plugin == null)
			{
				return;
			}
			// export config
			string filepath = Path.Combine(tempDir, product.ProductType + ".cnf");
			try
			{
				product.Plugin.RemotePlugin.ExportConfigFile(filepath);
			}
			catch (Exception ex)
			{
				DealWithPluginExceptionAction.Invoke(Dispatcher, WidgetData, ex, "ExportConfigFile");
			}

			if (!File.Exists(filepath))
			{
				Logger.Error("Associate.log", string.Format("Export failed: the product plugin don't export any config files. host: {0}, product: {1}", hostName, product.ProductType));
				return;
			}
			Logger.Info("Associate.log", string.Format("Export successful. host: {0}, product: {1}", hostName, product.ProductType));
		}

		private void ImportPluginData(Product product, string hostName, string tempDir)
		{
			if (product.Plugin == null)
			{
				return;
			}
			// The file name must match the one ExportPluginData used, since both derive it from
			// ProductType.
			string filepath = Path.Combine(tempDir, product.ProductType + ".cnf");
			// while voip import config file, must sure the file name is same as plugin name
			if (File.Exists(filepath))
			{
				try
				{
					product.Plugin.RemotePlugin.ImportConfigFile(filepath, true);
				}
				catch (Exception ex)
				{
					DealWithPluginExceptionAction.Invoke(Dispatcher, WidgetData, ex, "ImportConfigFile");
				}

				Logger.Info("Associate.log", string.Format("Import successful. host: {0}, product: {1}", hostName, filepath));
				// The file is deleted after the attempt whether or not ImportConfigFile threw,
				// since the exception is caught above.
				File.Delete(filepath);
			}

		}

		private string GetTempDir(CommonData commonData)
		{
			// uses temp directory instead of C:\ProgramData directly. aims to solve security problems
			string baseDirectory = string.Format("{0}\\temp\\{1}_{2}\\", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), commonData.HostName, Guid.NewGuid());
			if (!Directory.Exists(baseDirectory))
			{
				Directory.CreateDirectory(baseDirectory);
			}
			else
			{
				// An existing folder is wiped and recreated, so the caller always receives an
				// empty directory.
				Directory.Delete(baseDirectory, true);
				Directory.CreateDirectory(baseDirectory);
			}
			return baseDirectory;
		}

		public enum WidgetState
		{
			Initial,
			Modified,
			Error
		}

		/// <summary>
		/// Expects RightPanelViewModel and WidgetData to be set. It detaches the view panel so the
		/// data record no longer holds it.
		/// </summary>
		public virtual void Dispose()
		{
			AssociateHandler = null;
			RightPanelViewModel.Dispose();
			WidgetData.ViewPanel = null;
		}

		public enum DeviceStatus
		{
			/// <summary>
			/// NotSet means neither switch has been sent since the last SetData, so the next
			/// SetIsOnline call always acts.
			/// </summary>
			NotSet,
			AlreadyOnLine,
			AlreadyOnOffline
		}
	}
}
