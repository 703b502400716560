/*
 * Wraps a native discovery library as a single process-wide server. The constructor initializes
 * the library, registers three native callbacks and passes it the machine's IPv4 addresses on
 * interfaces that are up; Dispose terminates the library and frees the single-instance slot. Each
 * public operation takes one static lock, calls one native function and turns a nonzero status
 * into a DiscoveryServerException that carries the library's message. A missing DLL or entry point
 * becomes the same exception type. Native events arrive as JSON strings, are deserialized into
 * DiscoverySignatureDto and passed to whichever managed handler is set; events that arrive while
 * no handler is set are dropped.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Torbetor.Discovery.Server
{
    public class DiscoveryServer : IDisposable
    {

        public delegate void OnClientSignatureReceivedDelegate(DiscoverySignatureDto host);
        public delegate void OnHelloMessageReceivedDelegate(DiscoverySignatureDto host);
        public delegate void OnByeMessageReceivedDelegate(DiscoverySignatureDto host);

        /// <summary>
        /// Caller-supplied handlers. Each stays null until its Set...EventCallBack method runs, and
        /// while it is null the matching event is discarded after deserialization.
        /// </summary>
        private OnClientSignatureReceivedDelegate _signatureReceivedCallBack;
        private OnHelloMessageReceivedDelegate _helloMessageReceivedCallBack;
        private OnByeMessageReceivedDelegate _byeMessageReceivedCallBack;

        private const string _unableToLoadDll = "Unable to load native DLL";
        private const string _missingEntryPoint = "Missing entry point in native DLL";
        /// <summary>
        /// The single live server. The constructor sets it only after Initialize succeeds, Dispose
        /// clears it, and the constructor checks it under the lock to refuse a second instance.
        /// </summary>
        private static DiscoveryServer _instance;

        /// <summary>
        /// Native code holds only function pointers to these delegates, so these fields are what
        /// keep them referenced. Without them the garbage collector could reclaim a delegate that
        /// the library can still call.
        /// </summary>
        private NativeMethods.EventCallback _signatureReceivedNativeCallBack;
        private NativeMethods.EventCallback _helloMessageReceivedNativeCallBack;
        private NativeMethods.EventCallback _byeMessageReceivedNativeCallBack;

        public DiscoveryServer(string logFilePath, LogLevel logLevel)
        {
            // The lock is static, so it serializes two constructors racing on the static check.
            lock (_threadSafeLock)
            {
                if (_instance != null)
                {
                    throw new InvalidOperationException("Only one instance of DiscoveryServer is allowed.");
                }

                // _instance is assigned only after Initialize returns. A failure at any native
                // step therefore leaves the slot empty, and a later constructor call may try
                // again.
                Initialize(logFilePath, (int) logLevel);
                _instance = this;
            }
        }

        public void Dispose()
        {
            lock (_threadSafeLock)
            {
                // Terminate runs before the slot is cleared. If it throws, _instance still refers
                // to this object, so GetInstance keeps returning it and new construction stays
                // refused.
                Terminate();
                _instance = null;
            }
        }

        public static DiscoveryServer GetInstance()
        {
            // Reads the field without the lock. It throws NullReferenceException rather than
            // returning null when no server exists or after Dispose.
            if (_instance == null)
            {
                throw new NullReferenceException();
            }

            return _instance;
        }

        /// <summary>
        /// The library is set up first, then the three callbacks, then the broadcast provider with
        /// the local address list. Each HandleCallStatus throws on a nonzero status, so the later
        /// steps are skipped. The log level reaches native code as its enum number; for example,
        /// LogLevel.Debug becomes 3.
        /// </summary>
        private void Initialize(string logFilePath, int logLevel)
        {
            try
            {
                int status = NativeMethods.Initialize(logFilePath, logLevel);
                // CallerMemberName gives HandleCallStatus this method's name. A failure at any
                // step here therefore reads "call to "Initialize" failed: …", whichever native
                // function returned the error.
                HandleCallStatus(status);

                // The delegate is stored in the field before registration, so the field keeps it
                // alive for as long as native code may call it.
                _signatureReceivedNativeCallBack = OnClientSignatureReceived;
                HandleCallStatus(NativeMethods.SetClientSignatureReceivedEventCallBack(_signatureReceivedNativeCallBack));

                _helloMessageReceivedNativeCallBack = OnHelloMessageReceived;
                HandleCallStatus(NativeMethods.SetHelloMessageReceivedEventCallBack(_helloMessageReceivedNativeCallBack));

                _byeMessageReceivedNativeCallBack = OnByeMessageReceived;
                HandleCallStatus(NativeMethods.SetByeMessageReceivedEventCallBack(_byeMessageReceivedNativeCallBack));

                // Produces a JSON array of dotted IPv4 strings, or "[]" when no interface
                // qualifies.
                string localIpAddresses = GetJsonLocalIPAddresses();
                status = NativeMethods.InitBroadcastProvider(localIpAddresses);
                HandleCallStatus(status);
            }
            catch (DllNotFoundException e)
            {
                // The library is loaded at the first P/Invoke call, so a missing DLL shows up here
                // as DllNotFoundException. A DiscoveryServerException from HandleCallStatus, and
                // any other exception, passes through unwrapped.
                throw new DiscoveryServerException(_unableToLoadDll, e);
            }
            catch (EntryPointNotFoundException e)
            {
                throw new DiscoveryServerException(_missingEntryPoint, e);
            }
        }

        private void Terminate()
        {
            try
            {
                int status = NativeMethods.Terminate();
                HandleCallStatus(status);
            }
            catch (DllNotFoundException e)
            {
                throw new DiscoveryServerException(_unableToLoadDll, e);
            }
            catch (EntryPointNotFoundException e)
            {
                throw new DiscoveryServerException(_missingEntryPoint, e);
            }
        }
        
        public void Start()
        {
            // The lock is static, and every native call this class makes runs inside it, including
            // the calls from the constructor and Dispose. Calls into the library are therefore
            // serialized.
            lock (_threadSafeLock)
            {
                int status;
                try
                {
                    status = NativeMethods.StartServer();
                    HandleCallStatus(status);
                }
                catch (DllNotFoundException e)
                {
                    throw new DiscoveryServerException(_unableToLoadDll, e);
                }
                catch (EntryPointNotFoundException e)
                {
                    throw new DiscoveryServerException(_missingEntryPoint, e);
                }
            }
        }

        public void Stop()
        {
            lock (_threadSafeLock)
            {
                int status;
                try
                {
                    status = NativeMethods.StopServer();
                    HandleCallStatus(status);
                }
                catch (DllNotFoundException e)
                {
                    throw new DiscoveryServerException(_unableToLoadDll, e);
                }
                catch (EntryPointNotFoundException e)
                {
                    throw new DiscoveryServerException(_missingEntryPoint, e);
                }
            }
        }

        public void Discover()
        {
            lock (_threadSafeLock)
            {
                int status;
                try
                {
                    status = NativeMethods.Discover();
                    HandleCallStatus(status);
                }
                catch (DllNotFoundException e)
                {
                    throw new DiscoveryServerException(_unableToLoadDll, e);
                }
                catch (EntryPointNotFoundException e)
                {
                    throw new DiscoveryServerException(_missingEntryPoint, e);
                }
            }
        }

        public void ChangeClientsIPConfigurations(List<DiscoveryHostNicDto> nics)
        {
            lock (_threadSafeLock)
            {
                try
                {
                    // Newtonsoft writes each NIC with its property names as they are, for example
                    // [{"FriendlyName":…,"MACAddress":…,"IPAddress":…,"SubNetMask":…,"DefaultGateway":…,"MTU":…}].
                    // A null list becomes the text "null". A serialization error is not one of the
                    // caught types and propagates unwrapped.
                    string nicsConfigsJSON = JsonConvert.SerializeObject(nics);
                    int status = NativeMethods.ChangeClientsIPConfigurations(nicsConfigsJSON);
                    HandleCallStatus(status);
                }
                catch (DllNotFoundException e)
                {
                    throw new DiscoveryServerException(_unableToLoadDll, e);
                }
                catch (EntryPointNotFoundException e)
                {
                    throw new DiscoveryServerException(_missingEntryPoint, e);
                }
            }
        }

        public void ChangeClientHostName(string hostName, string macAddress)
        {
            lock (_threadSafeLock)
            {
                int status;
                try
                {
                    // Targets the client by MAC address. The overload below targets it by IP
                    // address and calls a different native function.
                    status = NativeMethods.ChangeClientsHostName(hostName, macAddress);
                    HandleCallStatus(status);
                }
                catch (DllNotFoundException e)
                {
                    throw new DiscoveryServerException(_unableToLoadDll, e);
                }
                catch (EntryPointNotFoundException e)
                {
                    throw new DiscoveryServerException(_missingEntryPoint, e);
                }
            }
        }

        public void ChangeClientHostName(string hostName, IPAddress ipAddress)
        {
            lock (_threadSafeLock)
            {
                int status;
                try
                {
                    // A null ipAddress throws NullReferenceException here, before any native call
                    // is made.
                    status = NativeMethods.ChangeClientsHostNameWithIP(hostName, ipAddress.ToString());
                    HandleCallStatus(status);
                }
                catch (DllNotFoundException e)
                {
                    throw new DiscoveryServerException(_unableToLoadDll, e);
                }
                catch (EntryPointNotFoundException e)
                {
                    throw new DiscoveryServerException(_missingEntryPoint, e);
                }
            }
        }
        
        public void RefreshClient(string macAddress)
        {
            lock (_threadSafeLock)
            {
                int status;
                try
                {
                    status = NativeMethods.RefreshClient(macAddress);
                    HandleCallStatus(status);
                }
                catch (DllNotFoundException e)
                {
                    throw new DiscoveryServerException(_unableToLoadDll, e);
                }
                catch (EntryPointNotFoundException e)
                {
                    throw new DiscoveryServerException(_missingEntryPoint, e);
                }
            }
        }

        public void ReachClient(IPAddress destIPAddress)
        {
            lock (_threadSafeLock)
            {
                int status;
                try
                {
                    // As above, a null destination throws before the native call.
                    status = NativeMethods.ReachClient(destIPAddress.ToString());
                    HandleCallStatus(status);
                }
                catch (DllNotFoundException e)
                {
                    throw new DiscoveryServerException(_unableToLoadDll, e);
                }
                catch (EntryPointNotFoundException e)
                {
                    throw new DiscoveryServerException(_missingEntryPoint, e);
                }
            }
        }

        public void SetMinCompatibleVersion(Version version)
        {
            lock (_threadSafeLock)
            {
                int status;
                try
                {
                    status = NativeMethods.SetMinCompatibleVersion(version.ToString());
                    HandleCallStatus(status);
                }
                catch (DllNotFoundException e)
                {
                    throw new DiscoveryServerException(_unableToLoadDll, e);
                }
                catch (EntryPointNotFoundException e)
                {
                    throw new DiscoveryServerException(_missingEntryPoint, e);
                }
            }
        }

        /// <summary>
        /// Collects IPv4 unicast addresses from interfaces whose status is Up; IPv6 addresses and
        /// interfaces that are down add nothing. No interface type is excluded, so a loopback
        /// address is included when that interface is up. For example, one up adapter holding an
        /// IPv4 and an IPv6 address yields one entry.
        /// </summary>
        private string GetJsonLocalIPAddresses()
        {
            System.Net.NetworkInformation.NetworkInterface[] list = 
                System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            List<string> ipAddresses = new List<string>();

            foreach (var networkInterface in list)
            {
                var ipProperties = networkInterface.GetIPProperties();
                foreach (var netIPAddress in ipProperties.UnicastAddresses)
                {
                    if (networkInterface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                        netIPAddress.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        ipAddresses.Add(netIPAddress.Address.ToString());
                    }
                }
            }

            return JsonConvert.SerializeObject(ipAddresses.ToArray());
        }

        public void SetClientSignatureReceivedEventCallBack(OnClientSignatureReceivedDelegate onClientSignatureReceived)
        {
            lock (_threadSafeLock)
            {
                try
                {
                    // Replaces any earlier handler, and null turns the signature event off. Only
                    // the managed field changes: the native callback registered in Initialize
                    // stays in place and still deserializes each event.
                    _signatureReceivedCallBack = onClientSignatureReceived;
                }
                catch (DllNotFoundException e)
                {
                    throw new DiscoveryServerException(_unableToLoadDll, e);
                }
                catch (EntryPointNotFoundException e)
                {
                    throw new DiscoveryServerException(_missingEntryPoint, e);
                }
            }
        }

        public void SetHelloMessageReceivedEventCallBack(OnHelloMessageReceivedDelegate onHelloMessageReceived)
        {
            lock (_threadSafeLock)
            {
                try
                {
                    // Same replacement rule as for signature handlers, here for hello events.
                    _helloMessageReceivedCallBack = onHelloMessageReceived;
                }
                catch (DllNotFoundException e)
                {
                    throw new DiscoveryServerException(_unableToLoadDll, e);
                }
                catch (EntryPointNotFoundException e)
                {
                    throw new DiscoveryServerException(_missingEntryPoint, e);
                }
            }
        }

        public void SetByeMessageReceivedEventCallBack(OnByeMessageReceivedDelegate onByeMessageReceived)
        {
            lock (_threadSafeLock)
            {
                try
                {
                    // Same replacement rule, here for bye events.
                    _byeMessageReceivedCallBack = onByeMessageReceived;
                }
                catch (DllNotFoundException e)
                {
                    throw new DiscoveryServerException(_unableToLoadDll, e);
                }
                catch (EntryPointNotFoundException e)
                {
                    throw new DiscoveryServerException(_missingEntryPoint, e);
                }
            }
        }

        /// <summary>
        /// Zero is the only success value. For any other status the native library supplies the
        /// message text, and memberName defaults to the calling method. A failed Start therefore
        /// throws "HandleCallStatus: call to "Start" failed: " followed by that text.
        /// </summary>
        internal static void HandleCallStatus(int status, [CallerMemberName] string memberName = null)
        {
            if (status == 0)
            {
                return;
            }

            string msg = $"HandleCallStatus: call to \"{memberName}\" failed: {NativeMethods.GetErrorMessage(status)}";
            throw new DiscoveryServerException(msg);
        }

        /// <summary>
        /// Called from native code with one JSON string; the event is dropped when no handler is
        /// set.
        /// </summary>
        internal void OnClientSignatureReceived(string jsonData)
        {
            // Runs on whatever thread the native library calls from, not on the thread that called
            // Start. The ?. operator reads the handler field once, so a concurrent
            // Set...EventCallBack cannot make it null between the check and the call.
            DiscoverySignatureDto host = JsonConvert.DeserializeObject<DiscoverySignatureDto>(jsonData);
            _signatureReceivedCallBack?.Invoke(host);
        }

        /// <summary>
        /// As with signatures, hello events are dropped when no handler is set.
        /// </summary>
        internal void OnHelloMessageReceived(string jsonData)
        {
            DiscoverySignatureDto host = JsonConvert.DeserializeObject<DiscoverySignatureDto>(jsonData);
            _helloMessageReceivedCallBack?.Invoke(host);
        }

        /// <summary>
        /// As with signatures, bye events are dropped when no handler is set.
        /// </summary>
        internal void OnByeMessageReceived(string jsonData)
        {
            DiscoverySignatureDto host = JsonConvert.DeserializeObject<DiscoverySignatureDto>(jsonData);
            _byeMessageReceivedCallBack?.Invoke(host);
        }

        /// <summary>
        /// The field is static, so every instance shares it and it exists before any constructor
        /// runs. Its initializer runs before the type is first used, even though it is declared at
        /// the end of the class.
        /// </summary>
        private static readonly object _threadSafeLock = new object();
    }
}
