using System;

namespace Truck.Configuration.IPlugin
{
    /// <summary>
    /// A command a plugin offers in the host's menus: Command is what the host passes back to
    /// ExecuteCustomCommand, Text is the menu header.
    /// </summary>
    [Serializable]
    public class CustomCommand
    {
        public CustomCommand(string command, string text)
        {
            Command = command;
            Text = text;
        }

        public string Command { get; private set; }

        public string Text { get; private set; }
    }
}
