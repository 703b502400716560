/*
 * Holds a replaceable callback that receives a dispatcher, device data, an exception and an
 * operation name.
 */
using System;
using Truck.Configuration.IPlugin;
using Truck.Model.Configuration;
using System.Windows.Threading;


namespace Truck.Unity.Configuration.Lib
{
    public static class ExceptionMessageUnity
    {
       public static Action<Dispatcher, CommonData, Exception, string> DealWithPluginExceptionAction { get; set; }
    }
}
