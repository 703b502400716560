// Stands in for SharpShell's SharpIconHandler: the base of an Explorer icon handler. Explorer and
// COM are not rebuilt; Load and Extract are the two calls the shell makes on an icon handler
// (hand over the file, then ask for its icon).
using System.Drawing;

namespace SharpShell.SharpIconHandler
{
    public abstract class SharpIconHandler : ISharpShellServer
    {
        /// <summary>
        /// The file the shell asks the icon for.
        /// </summary>
        public string SelectedItemPath { get; private set; }

        /// <summary>
        /// The shell hands over the file whose icon it wants.
        /// </summary>
        public void Load(string fileName)
        {
            SelectedItemPath = fileName;
        }

        /// <summary>
        /// The shell asks for the icon of the loaded file.
        /// </summary>
        public Icon Extract(bool smallIcon, uint iconSize)
        {
            return GetIcon(smallIcon, iconSize);
        }

        protected abstract Icon GetIcon(bool smallIcon, uint iconSize);

        /// <summary>
        /// The image of the icon nearest to the given size.
        /// </summary>
        protected Icon GetIconSpecificSize(Icon icon, Size size)
        {
            return new Icon(icon, size);
        }
    }
}
