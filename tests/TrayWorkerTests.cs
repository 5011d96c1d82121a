using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyraTix.Tests
{
    // Each test starts TrayWorker as Program.Main does once the licence check has passed.
    public class TrayWorkerTests
    {
        private readonly string _ini;

        public TrayWorkerTests()
        {
            _ini = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName, "game.ini");
            File.WriteAllText(_ini, "[Game]");
        }

        [Fact]
        public void LowCoolTimesAreSetBackAndLoggedAndLockTheScreen()
        {
            string logPath = Path.Combine(Helper.CreateGetCommonAppDirectory(), "log.log");
            int logStart = Poll.Text(logPath).Length;
            TrayWorker worker = new(_ini, "pw", false);

            // One low line: under Mono two lock screens open at once, each on its own thread, can crash the process.
            File.WriteAllLines(_ini, new[] { "[Game]", "CoolTime=30000", "cooltime=abc", "COOLTIME=29999" });

            // log.log is written after the ini file, so once it holds the reset both are done.
            string log = Poll.Until(() => Poll.Text(logPath).Substring(logStart), text => text.Contains("Line[4]"));
            Assert.Equal(new[] { "[Game]", "CoolTime=30000", "cooltime=abc", "CoolTime=30000" }, File.ReadAllLines(_ini));
            Assert.Contains("Line[4] was 'COOLTIME=29999'", log);
            Assert.DoesNotContain("Line[2]", log);
            BlockerForm blocker = Assert.Single(LockScreen.WaitForOpen());
            LockScreen.Type(blocker, "pw");
            Assert.True(LockScreen.WaitClosed(blocker));

            // A change with no low value is not written back.
            Thread.Sleep(1500);
            File.WriteAllLines(_ini, new[] { "CoolTime=45000" });
            DateTime old = new DateTime(2000, 1, 1);
            File.SetLastWriteTime(_ini, old);
            Thread.Sleep(3000);
            Assert.Equal(old, File.GetLastWriteTime(_ini));
        }

        [Fact]
        public void AFailedReadOrWriteIsLoggedAndTriedAgainAFewTimesASecondApart()
        {
            string errorPath = Path.Combine(Helper.CreateGetCommonAppDirectory(), "error.log");
            int errorStart = Poll.Text(errorPath).Length;
            TrayWorker worker = new(_ini, "pw", false);

            // Held open by the test alone, the file cannot be read. The five failed reads come a second
            // apart, so all are logged well within eight seconds.
            using (FileStream held = new(_ini, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                byte[] text = Encoding.ASCII.GetBytes("CoolTime=100");
                held.Write(text, 0, text.Length);
                held.Flush();
                Thread.Sleep(8000);
            }
            Assert.Equal(5, Poll.Text(errorPath).Substring(errorStart).Split(new[] { _ini }, StringSplitOptions.None).Length - 1);
            // Once the tries are given up, the next change is watched again. A failed write, here of
            // log.log while it is held open for reading, is tried again too and then lets go.
            string logPath = Path.Combine(Helper.CreateGetCommonAppDirectory(), "log.log");
            using (new FileStream(logPath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read))
            {
                File.WriteAllLines(_ini, new[] { "CoolTime=100" });
                Assert.Contains(logPath, Poll.Until(() => Poll.Text(errorPath).Substring(errorStart), text => text.Contains(logPath)));
            }
            // Unlocked before the next change: two lock screens open at once can crash Mono.
            BlockerForm first = Assert.Single(LockScreen.WaitForOpen());
            LockScreen.Type(first, "pw");
            Assert.True(LockScreen.WaitClosed(first));
            Thread.Sleep(2000);
            File.WriteAllLines(_ini, new[] { "CoolTime=100" });
            Assert.Equal("CoolTime=30000", Poll.Until(() => Poll.Text(_ini).Trim(), text => text == "CoolTime=30000"));
            LockScreen.Type(Assert.Single(LockScreen.WaitForOpen()), "pw");
        }

        [Fact]
        public void ScreenOnStartOpensTheLockScreen()
        {
            TrayWorker worker = new(_ini, "pw", true);

            BlockerForm blocker = Assert.Single(LockScreen.WaitForOpen());
            LockScreen.Type(blocker, "pw");
            Assert.True(LockScreen.WaitClosed(blocker));
        }

        [Fact]
        public void ExitFromTheTrayMenuStopsWatching()
        {
            TrayWorker worker = new(_ini, "pw", false);
            NotifyIcon icon = (NotifyIcon)typeof(TrayWorker).GetField("_trayIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(worker);
            Assert.Equal(new[] { "Open", "Exit" }, icon.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));

            icon.ContextMenuStrip.Items[1].PerformClick();

            Assert.False(icon.Visible);
            File.WriteAllLines(_ini, new[] { "CoolTime=100" });
            Thread.Sleep(3000);
            Assert.Equal(new[] { "CoolTime=100" }, File.ReadAllLines(_ini));
        }
    }
}
