using System.Reflection;
using System.Windows;

namespace PRIRORIO.Plugins.Truck.Core.Helper
{
    public static class NativeMethods
    {
        /// <summary>
        /// On pen/touch PCs set for right-handed use, Windows opens menus and pop-ups to the left of
        /// their owner. This makes the plug-in's pop-ups open left-aligned like on other PCs, for
        /// this process only.
        /// </summary>
        public static void FixPopup()
        {
            if (!SystemParameters.MenuDropAlignment) return;
            var field = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);
            if (field != null)
            {
                field.SetValue(null, false);
            }
        }
    }
}
