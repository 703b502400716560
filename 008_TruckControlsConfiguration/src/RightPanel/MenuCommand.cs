using System.Collections.Generic;
using System.Linq;
using Truck.Host;
using Truck.Model.Configuration;

namespace Truck.Controls.Configuration.RightPanel
{
    /// <summary>
    /// A plugin's custom command as a menu entry; Product is set for the Setup menu's commands,
    /// which run on every product of that type.
    /// </summary>
    public class MenuCommand
    {
        public string Command { get; set; }

        public string Text { get; set; }

        public Product Product { get; set; }

        /// <summary>
        /// The product plugin's Setup menu commands.
        /// </summary>
        public static List<MenuCommand> GetSetupCustomList(Product product)
        {
            return product.Plugin.RemotePlugin.GetSetupCustomCommands()
                .Where(command => command != null)
                .Select(command => new MenuCommand { Command = command.Command, Text = command.Text, Product = product })
                .ToList();
        }
    }

    /// <summary>
    /// The Setup menu commands of one product type.
    /// </summary>
    public class SetupCustomCommand
    {
        public List<MenuCommand> MenuList { get; set; }

        public Plugin Plugin { get; set; }

        public string ProductTypeName { get; set; }

        public string ProductVersion { get; set; }
    }
}
