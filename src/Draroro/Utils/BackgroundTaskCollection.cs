/*
 * Tracks background tasks with a label and start time so that faults get logged and a caller can
 * wait for all of them. Each Add attaches a continuation that logs any exception and removes the
 * task, and ProcessAllTasksAsync waits on tracked tasks five seconds at a time until none remain.
 */
using Google.Play.Games.Logging;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Google.Draroro.Utils
{
    [DebuggerDisplay("{Count} tasks")]
    public class BackgroundTaskCollection
    {
        private readonly ConcurrentDictionary<Task, (string Description, DateTime StartTime)>
            _backgroundTasks = new ConcurrentDictionary<Task, (string, DateTime)>();

        private static readonly Logger _log = Logger.ForEnclosingType();

        /// <summary>
        /// The caller-info attributes label the task as File:Member:Line of the code that called
        /// Add.
        /// </summary>
        public void Add(Task backgroundTask, [CallerFilePath] string callerFilePath = null,
            [CallerMemberName] string callerMemberName = null, [CallerLineNumber] int callerLineNumber = 0)
        {
            var callerFileName = Path.GetFileNameWithoutExtension(callerFilePath);
            var description = $"{callerFileName}:{callerMemberName}:{callerLineNumber}";

            Add(description, backgroundTask);
        }

        public void Add(string description, Task backgroundTask)
        {
            // The indexer overwrites the entry if the same task is added twice, keeping only the
            // newer description and start time.
            _backgroundTasks[backgroundTask] = (description, DateTime.Now);

            backgroundTask.ContinueWith(_ =>
            {
                if (backgroundTask.Exception != null)
                {
                    _log.Error($"Unhandled exception in background task: {backgroundTask.Exception:full}",
                        $"({description})");
                }

                Remove(backgroundTask);
            });
        }

        public void Remove(Task backgroundTask)
        {
            _backgroundTasks.TryRemove(backgroundTask, out _);
        }

        public async Task<bool> ProcessAllTasksAsync()
        {
            var didProcessAnyBackgroundTasks = false;
            while (true)
            {
                // FirstOrDefault on an empty dictionary yields a default tuple whose task is null,
                // which ends the loop.
                var (backgroundTask, (description, startTime)) = _backgroundTasks.FirstOrDefault();
                if (backgroundTask == null)
                {
                    break;
                }

                didProcessAnyBackgroundTasks = true;

                var delayTask = Task.Delay(TimeSpan.FromSeconds(5));
                // A task still running after five seconds stays in the dictionary, so it may be
                // picked again and warned about again until it finishes.
                if (await Task.WhenAny(delayTask, backgroundTask) == backgroundTask)
                {
                    Remove(backgroundTask);
                }
                else
                {
                    var startTimeString = startTime.ToString("HH:mm:ss.fff");
                    _log.Warn($"Long background task observed: {description} started at {startTimeString}",
                        $"(elapsed {(DateTime.Now - startTime).TotalSeconds:F3} s)");
                }
            }

            // True when at least one task was waited on.
            return didProcessAnyBackgroundTasks;
        }

        public bool ArePending => _backgroundTasks.Keys
            .Any(backgroundTask => !backgroundTask.IsCompleted);

        public int Count => _backgroundTasks.Count;
        
        public void Clear() => _backgroundTasks.Clear();
    }
}
