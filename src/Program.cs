/*
 * Starts the launcher as a single instance guarded by a named mutex. The instance holding the
 * mutex writes the two Flash interop assemblies from embedded resources when they are missing,
 * deletes a leftover ".old" copy of the executable, and runs the Launcher form. Any other instance
 * shows an "Already running" popup instead, and any exception shows its message in a popup.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace DorroTro
{
    static class Program
    {
        /// <summary>
        /// Created with initiallyOwned true, so the first process to create this name already owns
        /// it and its WaitOne returns at once. A later process gets no ownership here and must
        /// wait.
        /// </summary>
        private static Mutex mutex = new Mutex(true, "{8F6F0AC4-B9A1-45fd-A8CF-72F04E6BDE8F}");

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                // Waits up to 3000 ms; false means another launcher still holds the mutex.
                if (mutex.WaitOne(3000, true))
                {
                    // Check for AxInterop.ShockwaveFlashObjects.dll
                    if (!File.Exists("AxInterop.ShockwaveFlashObjects.dll"))
                    {
                        // The path is relative, so the file lands in the current working
                        // directory, which may differ from the executable's folder.
                        File.WriteAllBytes("AxInterop.ShockwaveFlashObjects.dll", Properties.Resources.AxInterop_ShockwaveFlashObjects);
                    }

                    // Check for Interop.ShockwaveFlashObjects.dll
                    if (!File.Exists("Interop.ShockwaveFlashObjects.dll"))
                    {
                        File.WriteAllBytes("Interop.ShockwaveFlashObjects.dll", Properties.Resources.Interop_ShockwaveFlashObjects);
                    }

                    // If it exists, delete the old
                    string fileExePath = Application.ExecutablePath;
                    if (File.Exists(fileExePath + ".old"))
                    {
                        File.Delete(fileExePath + ".old");
                    }

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new Launcher());
                    // The mutex is released only after the Launcher form closes, so new starts are
                    // refused while it is open.
                    mutex.ReleaseMutex();
                }
                else
                {
                    Application.Run(new Popup("Already running", "Launcher is already running, please wait for it to load, or close it and run it again", true));
                }
            }
            catch (Exception e)
            {
                // A start that fails tells the user why instead of ending silently.
                Application.Run(new Popup("Unable to start", e.Message, true));
            }
        }
    }
}
