/*
 * Manages log files on disk. It rotates a large log into a numbered backup stamped with the date,
 * prunes backups that are old or that push the total past a size limit, marks a family of logs
 * with a tag and a timestamp, and deletes a whole family. Every operation works on the files in
 * the log's directory whose names start with the log's base name and end in its extension.
 * File-system failures are caught and logged rather than thrown, so callers get null or an
 * unchanged directory instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Google.Play.Games.Logging;

public class LogUtil
{
    /// <summary>
    /// A log is rotated only at 500 * 1024 = 512,000 bytes or more. The deletion limit defaults to
    /// 104,857,600 bytes, but the code reads it through the settable
    /// LogFileSizeThresholdForDeletion property.
    /// </summary>
    private const long LogFileSizeThresholdForBackup = 500 * 1024;
    private const long DefaultLogFileSizeThresholdForDeletion = 100 * 1024 * 1024;
    public const string BackupSuffix = "-bkup-";
    
    public static string? BackUpLogFileIfLarge(string logFilePath, params string[] checkSuffixes)
    {
        var logFile = new FileInfo(logFilePath);
        var filePrefix = logFile.Name;
        var extension = logFile.Extension;
        filePrefix = filePrefix.Substring(0, filePrefix.Length - extension.Length);
        var oldDate = DateTime.Now.AddHours(-LogFileAgeThresholdForBackupHrs);
        var backupSuffixes = new[]{BackupSuffix}.Concat(checkSuffixes).ToList();

        long totalLogSize = logFile.Exists ? logFile.Length : 0;

        // The query sorts newest first and then filters, so sizes add up from the newest backup
        // down, starting from the live log's size. A backup is deleted if it is over 72 hours old,
        // and then it is not counted because || short-circuits. It is also deleted once the
        // running total reaches the limit. With a 40 MB log and backups of 30, 20 and 15 MB from
        // newest to oldest, the totals are 70, 90 and 105 MB, so only the oldest goes.
        TryDeleteIfPresent(from file in EnumerateLogsForPath(logFilePath)
                        orderby file.LastWriteTime descending
                        where backupSuffixes.Any(backupSuffix => file.Name.StartsWith($"{filePrefix}{backupSuffix}"))
                              && (file.LastWriteTime <= oldDate
                                  || (totalLogSize += file.Length) >= LogFileSizeThresholdForDeletion)
                        select file);
        
        if (!logFile.Exists)
        {
            _log.Debug($"{logFilePath} does not exist so cannot backup.");
            return null;
        }
        if (logFile.Length < LogFileSizeThresholdForBackup)
        {
            _log.Info($"{logFile.FullName} is under threshold so no need to back it up.");
            return null;
        }
        // A log over the deletion limit is discarded instead of being kept as a backup, and null
        // is returned whether or not the delete succeeds.
        if (logFile.Length > LogFileSizeThresholdForDeletion)
        {
            try
            {
                _log.Info($"Removing log file '{logFilePath}' as it is too large.");
                logFile.Delete();
            }
            catch (Exception e)
            {
                _log.Error($"Unable to delete log {logFilePath}: {e.Message}");
            }

            return null;
        }
        return BackUpLogFileInternal(logFile);
    }
    
    public static string? BackUpLogFile(string logFilePath)
    {
        if (!File.Exists(logFilePath))
        {
            _log.Debug($"{logFilePath} does not exist so cannot backup.");
            return null;
        }
        return BackUpLogFileInternal(new FileInfo(logFilePath));
    }
    
    private static string? BackUpLogFileInternal(FileInfo logFile)
    {
        var backupFileNameBase = logFile.Name;
        var extension = logFile.Extension;
        backupFileNameBase = backupFileNameBase.Substring(0, backupFileNameBase.Length - extension.Length);
        // For app.log the base becomes app-bkup-<yyyyMMdd>-, so the candidates are
        // app-bkup-<yyyyMMdd>-0001.log, then -0002.log and so on. The first name not already on
        // disk is used.
        backupFileNameBase = backupFileNameBase + BackupSuffix + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "-";
        int i = 0;
        string backupFilePath;
        do
        {
            i++;
            // At most 9,999 names per day are tried, and beyond that nothing is moved and null is
            // returned.
            if (i >= 10000)
            {
                // This should only happen if the clock has been turned back after the
                // last backup was performed.
                return null;
            }
            backupFilePath = Path.Combine(logFile.DirectoryName!, 
                $"{backupFileNameBase}{i:D4}{extension}");
        } while (File.Exists(backupFilePath));
        try
        {
            _log.Info($"{logFile.FullName} is above threshold so moving it to {backupFilePath}.");
            logFile.MoveTo(backupFilePath);
            return backupFilePath;
        }
        catch (Exception e)
        {
            _log.Error($"Unable to rename log {logFile.FullName} to {backupFilePath}: {e}");
            return null;
        }
    }

    /// <summary>
    /// Renames each file of the family, the live log included, by inserting check plus the current
    /// Unix time in hex right after the base name. Files whose remainder already starts with check
    /// are skipped, so repeated calls don't stack tags. With base app and check -c, app-bkup-x.log
    /// becomes app-c&lt;hex&gt;-bkup-x.log, and if that name is taken,
    /// app-c&lt;hex&gt;.1-bkup-x.log, .2 and so on are tried.
    /// </summary>
    public static void AddCheckAndTimestampToLogFiles(string logFilePath, string check)
    {
        var logFile = new FileInfo(logFilePath);
        var filePrefix = Path.GetFileNameWithoutExtension(logFile.Name);
        var changedLogComponents = check + DateTimeOffset.Now.ToUnixTimeSeconds().ToString("x");
        foreach (var otherLogFile in Directory.EnumerateFiles(logFile.DirectoryName!, filePrefix + "*" + logFile.Extension).Select(fileName => new FileInfo(fileName)))
        {
            var oldFileName = otherLogFile.Name;
            var fileNameTail = oldFileName.Substring(filePrefix.Length);
            if (fileNameTail.StartsWith(check))
            {
                continue;
            }
            
            // Find a unique new name, appending a number if we have to
            var newFilePath = Path.Combine(logFile.DirectoryName!, filePrefix + changedLogComponents + fileNameTail);
            int uniqueSuffix = 0;
            while (File.Exists(newFilePath))
            {
                ++uniqueSuffix;
                newFilePath = Path.Combine(logFile.DirectoryName!, $"{filePrefix}{changedLogComponents}.{uniqueSuffix}{fileNameTail}");
            }

            try
            {
                otherLogFile.MoveTo(newFilePath);
                _log.Info($"Renamed log {oldFileName} to {Path.GetFileName(newFilePath)}");
            }
            catch (Exception e)
            {
                _log.Error($"Unable to rename log {oldFileName} to {Path.GetFileName(newFilePath)}:", $"{e}");
            }
        }
    }
    
    /// <summary>
    /// Yields the files named base*extension in the log's directory. If the enumeration can't be
    /// started, it logs and returns an empty sequence, so callers find nothing to act on.
    /// </summary>
    private static IEnumerable<FileInfo> EnumerateLogsForPath(string logFilePath)
    {
        var logFile = new FileInfo(logFilePath);
        var filePrefix = logFile.Name;
        var extension = logFile.Extension;
        filePrefix = filePrefix.Substring(0, filePrefix.Length - extension.Length);
        try
        {
            return Directory.EnumerateFiles(logFile.DirectoryName!, filePrefix + "*" + extension)
                .Select(fileName => new FileInfo(fileName));
        }
        catch (DirectoryNotFoundException)
        {
            // That's ok, that happens when running unit or smoke tests.
            _log.Info($"Path not found: {logFilePath}");
            return Enumerable.Empty<FileInfo>();
        }
        catch (Exception e)
        {
            _log.Error($"Unable to enumerate log files for path {logFilePath}: {e}");
            return Enumerable.Empty<FileInfo>();
        }
    }

    /// <summary>
    /// Deletes every match of base*extension, which covers the live log, its backups and any other
    /// file sharing that prefix.
    /// </summary>
    public static void DeleteIfPresent(string logFilePath)
    {
        TryDeleteIfPresent(EnumerateLogsForPath(logFilePath));
    }
    
    /// <summary>
    /// Each delete is tried on its own, so a failure is logged as a warning and the remaining files
    /// are still processed.
    /// </summary>
    private static void TryDeleteIfPresent(IEnumerable<FileInfo> files)
    {
        foreach (var fileInfo in files)
        {
            try
            {
                _log.Info($"Removing old log {fileInfo.Name}");
                File.Delete(fileInfo.FullName);
            }
            catch (Exception e)
            {
                _log.Warn($"Unable to delete log {fileInfo.Name}: {e.Message}");
            }
        }
    }

    private static readonly Logger _log = Logger.ForEnclosingType();
    
    public static long LogFileSizeThresholdForDeletion { get; set; } = DefaultLogFileSizeThresholdForDeletion;
    
    // Consider a log "stale" if it is over 3 days old.  Stale logs will get deleted or backed up
    // according to size constraints rather than just the size constraints alone. 
    private const long LogFileAgeThresholdForBackupHrs = 72;
}
