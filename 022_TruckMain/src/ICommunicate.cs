/*
 * Contract for saving, checking saved state, prompting, and shutting down.
 */
using System.Windows;

namespace Truck.Main
{
	public interface ICommunicate

	{

        bool SaveFile();
        void ShutDown();
        bool CheckIsSaved();
        MessageBoxResult PopWindow();
    }
}
