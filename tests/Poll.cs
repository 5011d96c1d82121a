using System;
using System.IO;
using System.Threading;

namespace SyraTix.Tests
{
    static class Poll
    {
        // The watcher's events come a second or two after a write, so results are polled for.
        public static T Until<T>(Func<T> read, Func<T, bool> done)
        {
            DateTime deadline = DateTime.Now.AddSeconds(15);
            T value = read();
            while (!done(value) && DateTime.Now < deadline)
            {
                Thread.Sleep(200);
                value = read();
            }
            return value;
        }

        // The text of a log that the program may not have written yet. It is read so that the program
        // can still write it meanwhile: Mono refuses that write within one process otherwise.
        public static string Text(string path)
        {
            if (!File.Exists(path))
                return "";
            using (StreamReader reader = new(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }
    }
}
