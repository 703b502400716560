/*
 * P/Invoke declarations for the native discovery library, which the runtime locates by file name
 * when the first function is called. Every function except GetErrorMessage returns an int status,
 * and DiscoveryServer accepts it only when it is zero. String arguments are marshalled as ANSI
 * char pointers, and event callbacks cross as stdcall function pointers that take one JSON string.
 */
using System.Runtime.InteropServices;

namespace Torbetor.Discovery.Server
{
    internal class NativeMethods
    {
        private const string _nativeDllName = "DiscoveryServer.ExtC.dll";

        /// <summary>
        /// The constructor is private because the class only groups static externs and is never
        /// instantiated.
        /// </summary>
        private NativeMethods()
        {
        }

        [DllImport(_nativeDllName)]
        internal static extern int Initialize([MarshalAs(UnmanagedType.LPStr)]string logFilePath, int logLevel);

        [DllImport(_nativeDllName)]
        internal static extern int Terminate();

        [DllImport(_nativeDllName)]
        internal static extern int StartServer();

        [DllImport(_nativeDllName)]
        internal static extern int StopServer();

        /// <summary>
        /// The runtime copies the returned char* into a managed string and then frees the native
        /// buffer with CoTaskMemFree. The library therefore has to allocate the message in a way
        /// that call can release.
        /// </summary>
        [DllImport(_nativeDllName)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        internal static extern string GetErrorMessage(int errorCode);

        [DllImport(_nativeDllName)]
        internal static extern int Discover();

        [DllImport(_nativeDllName)]
        internal static extern int ChangeClientsIPConfigurations([MarshalAs(UnmanagedType.LPStr)]string nicsConfigsJSON);

        [DllImport(_nativeDllName)]
        internal static extern int ChangeClientsHostName([MarshalAs(UnmanagedType.LPStr)]string hostName, [MarshalAs(UnmanagedType.LPStr)]string macAddress);

        [DllImport(_nativeDllName)]
        internal static extern int ChangeClientsHostNameWithIP([MarshalAs(UnmanagedType.LPStr)]string hostName, [MarshalAs(UnmanagedType.LPStr)]string ipAddress);

        [DllImport(_nativeDllName)]
        internal static extern int RefreshClient([MarshalAs(UnmanagedType.LPStr)]string macAddress);

        [DllImport(_nativeDllName)]
        internal static extern int ReachClient([MarshalAs(UnmanagedType.LPStr)]string destIPAddress);
        
        /// <summary>
        /// Native code receives only a function pointer for this delegate, so the managed instance
        /// must stay referenced for as long as it is registered. DiscoveryServer keeps each one in
        /// a field.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void EventCallback([MarshalAs(UnmanagedType.LPStr)]string jsonData);

        [DllImport(_nativeDllName)]
        internal static extern int SetClientSignatureReceivedEventCallBack(EventCallback clientSignatureReceivedEventCallBack);

        [DllImport(_nativeDllName)]
        internal static extern int SetHelloMessageReceivedEventCallBack(EventCallback helloMessageReceivedEventCallBack);

        [DllImport(_nativeDllName)]
        internal static extern int SetByeMessageReceivedEventCallBack(EventCallback byeMessageReceivedEventCallBack);

        [DllImport(_nativeDllName)]
        internal static extern int InitBroadcastProvider([MarshalAs(UnmanagedType.LPStr)]string jsonAddresses);

        [DllImport(_nativeDllName)]
        internal static extern int SetMinCompatibleVersion([MarshalAs(UnmanagedType.LPStr)]string version);
    }
}
