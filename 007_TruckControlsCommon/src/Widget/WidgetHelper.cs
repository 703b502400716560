using Truck.Model.Configuration;
using System;
using System.Reflection;
using System.Windows.Controls;

namespace Truck.Controls.Common.Widget
{
    public class WidgetHelper
    {
        /// <summary>
        /// Builds the tile type from the device type: MPC gives WidgetTBDevice, and any other
        /// value uses its enum name. The lookup ignores case and throws if the type doesn't exist.
        /// Tag carries the data that the sort comparers read.
        /// </summary>
        public static UserControl GetWidget(CommonData dataInfo)
        {
            var widgetTypeName = $"Truck.Controls.Common.Widget.Widget{GetCustomDeviceType(dataInfo.CustomDeviceType)}Device";
            UserControl uc = (UserControl)Activator.CreateInstance(Assembly.Load(new AssemblyName("Truck.Controls.Common")).GetType(widgetTypeName, true, true));
            uc.Tag = dataInfo;
            return uc;
        }

        private static string GetCustomDeviceType(DeviceType deviceType)
        {
            return deviceType == DeviceType.MPC ? "TB" : deviceType.ToString();
        }
    }

}
