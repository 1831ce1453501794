/*
 * Writes to a Log with the file as its only destination and checks the resulting lines. Each Log
 * gets a name built from a new GUID, so tests running at the same time never share one. The tests
 * treat writes as possibly delayed: WaitForLines polls before the log is disposed, and one test
 * checks that disposing still writes an entry that was only queued.
 */
using System;
using System.IO;
using System.Linq;
using Nordeno.IO;
using Xunit;
using Zendeno;

namespace Print3d.Tests
{
    public class LogTests
    {
        private static void WaitForLines(string path, int count)
        {
            // Polls at most 100 times, 50 ms apart (about 5 s), then gives up silently; the
            // asserts after disposal report any missing lines.
            for (int i = 0; i < 100 && ReadLines(path).Length < count; ++i)
                System.Threading.Thread.Sleep(50);
        }

        private static string[] ReadLines(string path)
        {
            // FileShare.ReadWrite and Delete let this reader open the file while the log still
            // holds it open for writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void WritesEntriesInOrderWithLevels()
        {
            string directory = DirectoryEx.CreateTemporary();
            string path = Path.Combine(directory, "test.log");
            using (Log log = new Log("Print3dTestLog" + Guid.NewGuid().ToString("N")))
            {
                log.Destinations = LogDestinations.File;
                log.OpenFile(path);
                log.Error("first {0}", 1);
                log.Warning("second");
                log.Info("third");
                WaitForLines(path, 3);
            }

            // Read only after disposal, so all entries have been written and the file released.
            string[] lines = File.ReadAllLines(path);
            Assert.Equal(3, lines.Length);
            // Each line ends in level, tab and message, with the format argument filled in: "first
            // {0}" with 1 gives "first 1".
            Assert.EndsWith("ERROR\tfirst 1", lines[0]);
            Assert.EndsWith("WARN\tsecond", lines[1]);
            Assert.EndsWith("INFO\tthird", lines[2]);
            Directory.Delete(directory, true);
        }

        [Fact]
        public void WritesEntriesStillQueuedWhenClosed()
        {
            string directory = DirectoryEx.CreateTemporary();
            string path = Path.Combine(directory, "test.log");
            using (Log log = new Log("Print3dTestLog" + Guid.NewGuid().ToString("N")))
            {
                log.Destinations = LogDestinations.File;
                log.OpenFile(path);
                log.Info("last");
            }

            // No WaitForLines here: disposing alone must write the queued entry.
            Assert.EndsWith("INFO\tlast", File.ReadAllLines(path).Single());
            Directory.Delete(directory, true);
        }

        [Fact]
        public void FiltersLevelsNotActive()
        {
            string directory = DirectoryEx.CreateTemporary();
            string path = Path.Combine(directory, "test.log");
            using (Log log = new Log("Print3dTestLog" + Guid.NewGuid().ToString("N")))
            {
                log.Destinations = LogDestinations.File;
                // Only the Error level is active, so the Info call below writes nothing.
                log.Levels = LogLevel.Error;
                log.OpenFile(path);
                log.Info("hidden");
                log.Error("shown");
                // Waits for just one line, because only the Error entry should ever appear.
                WaitForLines(path, 1);
            }

            Assert.Single(File.ReadAllLines(path).Where(l => l.EndsWith("shown")));
            Assert.DoesNotContain(File.ReadAllLines(path), l => l.EndsWith("hidden"));
            Directory.Delete(directory, true);
        }
    }
}
