/*
 * Exercises LogUtil on a log path and its sibling files in a temporary folder made per test:
 * size-based backup, deletion past a threshold, backup numbering, renaming with a suffix, and
 * removal. Dispose restores the static deletion threshold and deletes the folder, so no test sees
 * another's files or threshold.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Google.Play.Games.Logging;
using Xunit;

namespace Google.Draroro.Utils.Tests
{
    public class LogUtilTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("logutil").FullName;
        private readonly string _logPath;

        public LogUtilTests()
        {
            _logPath = Path.Combine(_folder, "app.log");
        }

        public void Dispose()
        {
            LogUtil.LogFileSizeThresholdForDeletion = 100 * 1024 * 1024;
            Directory.Delete(_folder, true);
        }

        private string[] FileNames() =>
            Directory.GetFiles(_folder).Select(Path.GetFileName).OrderBy(name => name).ToArray();

        [Fact]
        public void A_large_log_is_backed_up_and_a_small_one_stays()
        {
            File.WriteAllBytes(_logPath, new byte[100]);
            Assert.Null(LogUtil.BackUpLogFileIfLarge(_logPath));
            Assert.Equal(new[] { "app.log" }, FileNames());

            // 600,000 bytes is large enough to back up, while 100 bytes is not.
            File.WriteAllBytes(_logPath, new byte[600_000]);
            var backup = LogUtil.BackUpLogFileIfLarge(_logPath);

            // A backup name is the base name, then -bkup-, then today's date as yyyyMMdd in the
            // invariant culture, then a four-digit counter from 0001; the log itself is moved, not
            // copied.
            var expected = $"app-bkup-{DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture)}-0001.log";
            Assert.Equal(Path.Combine(_folder, expected), backup);
            Assert.Equal(new[] { expected }, FileNames());
            // With app.log gone there is nothing to back up, so the call returns null.
            Assert.Null(LogUtil.BackUpLogFileIfLarge(_logPath));
        }

        [Fact]
        public void A_log_over_the_deletion_threshold_is_deleted_with_its_old_backups()
        {
            // The threshold is lowered below the 600,000-byte log, so the log is deleted instead
            // of backed up, and so is the app-bkup backup; app-other.log is not a backup name and
            // stays.
            LogUtil.LogFileSizeThresholdForDeletion = 550_000;
            File.WriteAllBytes(Path.Combine(_folder, "app-bkup-20260101-0001.log"), new byte[10]);
            File.WriteAllBytes(Path.Combine(_folder, "app-other.log"), new byte[10]);
            File.WriteAllBytes(_logPath, new byte[600_000]);

            Assert.Null(LogUtil.BackUpLogFileIfLarge(_logPath));
            Assert.Equal(new[] { "app-other.log" }, FileNames());
        }

        [Fact]
        public void BackUpLogFile_takes_the_next_free_number()
        {
            // A missing log gives null.
            Assert.Null(LogUtil.BackUpLogFile(_logPath));
            File.WriteAllText(_logPath, "one");
            var first = LogUtil.BackUpLogFile(_logPath);
            File.WriteAllText(_logPath, "two");
            var second = LogUtil.BackUpLogFile(_logPath);

            Assert.EndsWith("-0001.log", first);
            Assert.EndsWith("-0002.log", second);
            // The second backup takes 0002, past the first, and holds the newer text.
            Assert.Equal("two", File.ReadAllText(second));
        }

        [Fact]
        public void AddCheckAndTimestampToLogFiles_renames_the_logs_not_yet_checked()
        {
            File.WriteAllText(_logPath, "");
            File.WriteAllText(Path.Combine(_folder, "app-bkup-1.log"), "");
            File.WriteAllText(Path.Combine(_folder, "app-crash.log"), "");
            File.WriteAllText(Path.Combine(_folder, "other.log"), "");

            // app-crash.log already carries the given suffix and other.log has another base name,
            // so both keep their names.
            LogUtil.AddCheckAndTimestampToLogFiles(_logPath, "-crash");

            var names = FileNames();
            Assert.Equal(4, names.Length);
            Assert.Contains("app-crash.log", names);
            Assert.Contains("other.log", names);
            // app-bkup-1.log becomes a name that starts with app-crash and ends with -bkup-1.log,
            // and app.log becomes a further app-crash name, leaving four files.
            Assert.Single(names, name => name.StartsWith("app-crash") && name.EndsWith("-bkup-1.log"));
            Assert.Single(names, name => name.StartsWith("app-crash") && name != "app-crash.log"
                && !name.Contains("bkup"));
        }

        [Fact]
        public void DeleteIfPresent_removes_every_log_of_the_path()
        {
            File.WriteAllText(_logPath, "");
            File.WriteAllText(Path.Combine(_folder, "app-bkup-1.log"), "");
            File.WriteAllText(Path.Combine(_folder, "other.log"), "");

            LogUtil.DeleteIfPresent(_logPath);
            // A path whose folder does not exist is accepted without throwing.
            LogUtil.DeleteIfPresent(Path.Combine(_folder, "missing", "app.log"));

            Assert.Equal(new[] { "other.log" }, FileNames());
        }
    }
}
