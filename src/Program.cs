using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SyraTix
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            TrayWorker trayAppContext = null;
            try
            {
                //Create File if it does not exist OPEN default
                string[] configLines = { @"C:\PathToIniFile\file.ini", "passwordToCloseScreen", "key" };
                // The config file must have at least three lines: the ini path, the lock-screen
                // password and the key. Fewer lines throw on the index access below.
                string commonDataDir = Helper.CreateGetCommonAppDirectory();
                string configLocation = Path.Combine(commonDataDir, "config.txt");
                if (File.Exists(configLocation)) //read from file if not there then write new default
                {
                    configLines = File.ReadAllLines(configLocation);
                }
                else //default,open changed config
                {
                    // A default file is written first so there is something to edit. It is read
                    // back only after the message box closes, so any edits saved before OK are
                    // used.
                    File.WriteAllLines(configLocation, configLines);
                    System.Diagnostics.Process.Start("explorer.exe", Helper.CreateGetCommonAppDirectory());
                    MessageBox.Show("Change the config before pressing OK!");
                    configLines = File.ReadAllLines(configLocation);
                }
                // Checked before the tray context exists, so a failed check ends the program
                // without a tray icon.
                EnsureKey(configLines[2]);
                // Any command-line argument at all makes the lock screen show at startup.
                trayAppContext = new TrayWorker(configLines[0], configLines[1], args.Length!=0);
                Application.Run(trayAppContext);
            }
            catch(Exception ex)
            {
                // The tray icon is only set if the constructor finished. Disposing it here keeps a
                // stray icon from staying in the tray.
                trayAppContext?.Dispose();
                
                string dirPath = Helper.CreateGetCommonAppDirectory();
                string filePath = Path.Combine(dirPath, "error.log");
                File.AppendAllText(filePath,$"Date:{DateTime.Now:u}{Environment.NewLine}{ex.Message}{Environment.NewLine}{ex.StackTrace ?? "NoStackTrace"}{Environment.NewLine}{Environment.NewLine}");
                MessageBox.Show($"Critical error in iniWatcher.{Environment.NewLine}{ex.Message}");
            }
            
        }

        private static void EnsureKey(string key)
        {
            var kee = new string("thankYou<3ForSupportingFreeDevs".Reverse().ToArray());
            // The check depends on the current date. Before the cutoff any key passes, and after
            // it only the embedded value does.
            if(DateTime.Now > new DateTime(2023,03,13) && !key.Equals(kee))
            {
                throw new Exception("Pay the Dev");
            }
        }
    }
}
