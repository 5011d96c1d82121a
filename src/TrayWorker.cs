using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SyraTix
{
    class TrayWorker: ApplicationContext
    {
        private readonly string _password;
        private readonly NotifyIcon _trayIcon;
        private readonly FileSystemWatcher _watcher;
        private bool _selfLock = false;
        public TrayWorker(string filePath, string password, bool screenOnStart)
        {
            // Both names come from the configured path, and the watcher follows only that one file
            // in its folder.
            string fileDir = Path.GetDirectoryName(filePath) ?? throw new DirectoryNotFoundException($"{filePath} does not exist.");
            string fileName = Path.GetFileName(filePath) ?? throw new FileNotFoundException($"{filePath} does not exist.");
            
            _password = password;
            // Only last-write changes raise Changed. Renames or deletes of the ini file go
            // unnoticed.
            _watcher = new FileSystemWatcher(fileDir, fileName){
                EnableRaisingEvents = true,
                NotifyFilter = NotifyFilters.LastWrite
            };
            _watcher.Changed += Watcher_Changed;

            ContextMenuStrip contextMenu = new ContextMenuStrip();
            AddContextMenuItemAndAction(contextMenu,"Open",(a, e) =>
            {
                System.Diagnostics.Process.Start("explorer.exe", Helper.CreateGetCommonAppDirectory());
            });
            AddContextMenuItemAndAction(contextMenu,"Exit",(a, e) =>
            {
                Exit();
            });
            string? fullPath = Assembly.GetEntryAssembly()?.Location;
            if (fullPath == null)
            {
                throw new("Could not locate .exe");
            }
            DirectoryInfo dirInfo = Directory.GetParent(fullPath) ?? throw new DirectoryNotFoundException("The Program could not find it's own folder... No, I am not making this shit up -_-");

            string logoLoc = Path.Combine(dirInfo.FullName,"calvizaLogo.ico");
            _trayIcon = new NotifyIcon(){
                Icon = new Icon(logoLoc),
                ContextMenuStrip = contextMenu,
                Visible = true
            };

            // The form runs modally on a pool thread so the constructor returns and the message
            // loop can start.
            if(screenOnStart)
            Task.Factory.StartNew(()=>
                {
                    BlockerForm blocker = new(_password);
                    blocker.ShowDialog();
                });
        }
        private static void AddContextMenuItemAndAction(ContextMenuStrip contextMenuStrip,string itemText,EventHandler eventHandler)
        {
            var item = new ToolStripMenuItem(itemText);
            item.Click += eventHandler;
            contextMenuStrip.Items.Add(item);
        }

        private async void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Rewriting the file raises Changed again. This flag drops those events until the
            // write below is done.
            if(_selfLock) return;
            _selfLock = true;
            bool diffNeedsRead = true;
            int failedTries = 0;
            while (diffNeedsRead)
            {
                try
                {
                    List<string> logs = new(){$"Date[{DateTime.Now}]"};
                    int lineNum = 0;
                    string[] copy = File.ReadAllLines(e.FullPath);
                    // The lambda runs once per line through ToArray, so lineNum is the 1-based
                    // line number in the log. Its side effects, a blocker and a log entry, happen
                    // once for each low CoolTime line.
                    string[] edited = copy.Select((line) => {
                        lineNum++;
                        if (line.StartsWith("CoolTime=", StringComparison.OrdinalIgnoreCase))
                        {
                            // A line like "CoolTime=12000" gives "12000". Text that does not parse
                            // as an int is kept as it is.
                            string? lastPart = line.Split(new char[] { '=' }).LastOrDefault() ?? "30000";
                            if (int.TryParse(lastPart, out var time))
                            {
                                // Only values below 30000 are raised. Equal or higher values are
                                // left alone.
                                if (time < 30000)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BlockerForm blocker = new(_password);
                                        blocker.ShowDialog();
                                    });
                                    logs.Add($"Line[{lineNum}] was '{line}' changed back to 'CoolTime=30000'.{Environment.NewLine}");
                                    line = "CoolTime=30000";
                                }
                            }
                        }
                        return line;
                    }).ToArray();
                    diffNeedsRead = false;

                    //This will actually hold the thread execution until _selfLock = false;
                    while (_selfLock)
                    {
                        try
                        {
                            // The file is written only when a value changed, so the app never
                            // causes a change event itself without a reason.
                            if (!(copy.SequenceEqual(edited)))
                            {
                                File.WriteAllLines(e.FullPath, edited);
                                // The first entry is always the date header, so more than one
                                // entry means at least one line was reset.
                                if (logs.Count > 1)
                                    File.AppendAllLines(Path.Combine(Helper.CreateGetCommonAppDirectory(),"log.log"),logs);
                            }
                            _selfLock = false;
                        }
                        finally
                        {
                        }
                        //Give some time for event propagation
                        await Task.Delay(1000);
                    }
                    

                }
                catch (Exception ex)
                {
                    // A failed read or write is logged and the file is read again a second later.
                    // After five failures the change is given up, and the next change event starts over.
                    string dirPath = Helper.CreateGetCommonAppDirectory();
                    string filePath = Path.Combine(dirPath, "error.log");
                    File.AppendAllText(filePath,$"Date:{DateTime.Now:u}{Environment.NewLine}{ex.Message}{Environment.NewLine}{ex.StackTrace ?? "NoStackTrace"}{Environment.NewLine}{Environment.NewLine}");
                    if (++failedTries == 5)
                    {
                        diffNeedsRead = false;
                        _selfLock = false;
                    }
                    else
                    {
                        // A write fails after diffNeedsRead was cleared, so it is set again here.
                        diffNeedsRead = true;
                        await Task.Delay(1000);
                    }

                }
            }
        }
        private void Exit()
        {
            //1 Cleanup
            _trayIcon.Visible = false;
            // The watcher is disposed before Application.Exit so no Changed event fires during
            // shutdown.
            _watcher.Dispose();
            _trayIcon.Dispose();

            //2 Stop App
            Application.Exit();
        }
    }
}
