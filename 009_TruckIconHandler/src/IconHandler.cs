using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using SharpShell.Attributes;
using SharpShell.SharpIconHandler;
using Truck.IconHandler.Properties;

namespace Truck.IconHandler
{
    [ComVisible(true)]
    [COMServerAssociation(AssociationType.ClassOfExtension, ".cnf")]
    public class IconHandler : SharpIconHandler
    {
        /// <summary>
        /// The installation path of Truck Manager
        /// </summary>
        private string _installationPath;

        /// <summary>
        /// Gets the installation path.
        /// </summary>
        private void GetInstallaionPath()
        {

            // Get the installation Path
            var localMachine = Environment.Is64BitOperatingSystem ? Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\TORBETOR Broadcast Equipment\Truck Manager\Settings") : Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TORBETOR Broadcast Equipment\Truck Manager\Settings");
            if (localMachine != null)
            {
                // GetValue returns null when InstallPath is absent, so ToString throws here inside
                // the constructor.
                _installationPath = localMachine.GetValue("InstallPath").ToString();
                localMachine.Close();
            }
        }

        public IconHandler()
        {
            GetInstallaionPath();
        }

        protected override Icon GetIcon(bool smallIcon, uint iconSize)
        {
            Icon icon = null;

            try
            {
                // get the ISO Name we need to get the icon for
                var isoName = Path.GetFileNameWithoutExtension(SelectedItemPath);

                if (isoName != null)
                {
                    // Get the last part of the filename, eg 2015NR-R001 || NR-R001 ||R001
                    var partNames = isoName.Split('-');

                    // With no hyphen, the part after the first dot is kept, or the whole name if
                    // there is no dot (IndexOf gives -1, so Substring(0)); otherwise the text
                    // after the last hyphen, e.g. "2015NR-R001" gives "R001".
                    var fileName = partNames.Count() == 1 ? isoName.Substring(isoName.IndexOf('.') + 1) : isoName.Substring(isoName.LastIndexOf('-') + 1);

                    // Icon file Location
                    string iconLocation = Path.Combine(_installationPath, @"icon\file");

                    // The directory exists, start to look there
                    if (Directory.Exists(iconLocation))
                    {
                        // The leading wildcard matches any prefix, so "2015NR-R001.ico" and
                        // "NR-R001.ico" both match "R001".
                        var filesInfo = new DirectoryInfo(iconLocation).GetFiles("*" + fileName + ".ico");

                        // If we find any file
                        if (filesInfo.Any())
                        {
                            var files = new List<Tuple<string, string>>();
                            foreach (var fileInfo in filesInfo)
                            {
                                // The prefix is the text before the first hyphen, or the whole
                                // file name when it has none.
                                var temp = fileInfo.Name.Split('-');
                                files.Add(new Tuple<string, string>(temp[0], fileInfo.FullName));
                            }

                            // Sort the files by name prefix, descending
                            files.Sort((left, right) => String.Compare(right.Item1, left.Item1, StringComparison.OrdinalIgnoreCase));

                            // return the first one
                            icon = new Icon(files[0].Item2);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including a missing or unreadable icon file or a null installation
                // path in Path.Combine, falls back to the built-in icon.
                icon = Resources.TORBETOR_NEW_IN;
            }

            // no icon, get it default
            if (icon == null)
            {
                // Reached when the name has no matching icon or the folder is missing.
                icon = Resources.TORBETOR_NEW_IN;
            }

            // The same size is used for both dimensions, so icons are always square.
            return GetIconSpecificSize(icon, new Size((int)iconSize, (int)iconSize));
        }
    }
}
