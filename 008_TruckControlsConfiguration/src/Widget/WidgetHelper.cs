namespace Truck.Controls.Configuration.Widget
{
    using System;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using Truck.Model.Configuration;

    /// <summary>
    /// Widget帮助类
    /// </summary>
    public class WidgetHelper
    {
        public static UserControl CreateWidget(
          CommonData dataInfo,
          ResizeWindowUnity resizeWindowUnity)
        {
            // Example: a type name of "PC" resolves to
            // Truck.Controls.Configuration.Widget.WidgetPCMain. The Tag holds the whole data
            // object.
            UserControl widgetTool = CreateWidget(
                    string.Format("Truck.Controls.Configuration.Widget.Widget{0}Main", dataInfo.WidgetTypeName),
                    dataInfo.WidgetTypeName,
                    resizeWindowUnity);
            widgetTool.Tag = dataInfo;

            return widgetTool;
        }

        public static UserControl CreateListWidget(CommonData dataInfo, ResizeWindowUnity resizeWindowUnity)
        {
            UserControl widgetTool = CreateWidget(
                    string.Format("Truck.Controls.Configuration.Widget.Widget{0}ListMain", dataInfo.WidgetTypeName),
                    dataInfo.WidgetTypeName,
                    resizeWindowUnity);
            // Unlike CreateWidget, the Tag here holds only the type name string.
            widgetTool.Tag = dataInfo.WidgetTypeName;
            return widgetTool;
        }

        /// <summary>
        /// 创建控件
        /// </summary>
        /// <param name="widgetNamespace">命名空间</param>
        /// <param name="widgetTypeName">类型名称</param>
        /// <param name="resizeWindowUnity">布局大小类</param>
        /// <returns>控件</returns>
        private static UserControl CreateWidget(
            string widgetNamespace,
            string widgetTypeName,
            ResizeWindowUnity resizeWindowUnity)
        {
            Assembly assembly = Assembly.Load(new AssemblyName("Truck.Controls.Configuration"));
            // The lookup ignores case and throws if no type matches, so an unknown type name never
            // yields null.
            Type widgetType = assembly.GetType(
               widgetNamespace,
               throwOnError: true,
               ignoreCase: true);
            // The type needs a public constructor taking only a ResizeWindowUnity, otherwise
            // CreateInstance throws.
            UserControl widgetTool = (UserControl)Activator.CreateInstance(
                widgetType,
                new object[] { resizeWindowUnity });
            return widgetTool;
        }
    }
}
