/*
 * Associates .tm files with TruckManager.exe in the program's own folder and makes it the current
 * user's default opener.
 */
using Microsoft.Win32;
using System.IO;

namespace Truck.TMConfigFileShellOpenHelper
{
    class Program
    {
        static void Main(string[] args)
        {
            Registry.SetValue(@"HKEY_CLASSES_ROOT\.tm", "", "Truck.Main.exe");

            string str = Path.Combine(
                System.AppDomain.CurrentDomain.BaseDirectory, "TruckManager.exe");  
            // 为什么要加个双引号？ 因为有可能指定的目录里有空格
            str = '"' + str + '"';
            // The shell replaces %1 with the opened file's path, which is quoted so a path with
            // spaces stays one argument.
            str += " " + '"' + "%1" + '"';

            Registry.SetValue(@"HKEY_CLASSES_ROOT\Applications\Truck.Main.exe\shell\open\command", "", str);

            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.tm\UserChoice", "Progid", @"Applications\Truck.Main.exe");
        }
    }
}
