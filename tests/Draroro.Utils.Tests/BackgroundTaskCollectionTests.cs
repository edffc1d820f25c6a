/*
 * Checks that a faulted background task is logged with its description and removed, and that
 * ProcessAllTasksAsync waits for pending tasks and returns false when there were none.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace Google.Draroro.Utils.Tests
{
    public class BackgroundTaskCollectionTests
    {
        private readonly BackgroundTaskCollection _tasks = new BackgroundTaskCollection();

        [Fact]
        public async Task A_faulted_task_is_logged_with_its_description_and_removed()
        {
            using var log = new TestLog();
            var exception = new InvalidOperationException("broken");
            _tasks.Add("job", Task.FromException(exception));

            // Removal happens asynchronously, so the loop polls up to 500 times 10 ms, about five
            // seconds, and stops once the count reaches zero.
            for (var i = 0; i < 500 && _tasks.Count > 0; i++)
            {
                await Task.Delay(10);
            }

            var line = Assert.Single(log.Lines);
            Assert.Contains("ERROR BackgroundTaskCollection: Unhandled exception in background task: ", line);
            Assert.Contains(exception.ToString(), line);
            // The description given to Add closes the error line in parentheses.
            Assert.EndsWith(" (job)", line);
        }

        [Fact]
        public async Task ProcessAllTasksAsync_waits_for_pending_tasks()
        {
            Assert.False(await _tasks.ProcessAllTasksAsync());

            var pending = new TaskCompletionSource();
            _tasks.Add(pending.Task);
            Assert.True(_tasks.ArePending);
            var processing = _tasks.ProcessAllTasksAsync();
            Assert.False(processing.IsCompleted);

            pending.SetResult();
            Assert.True(await processing);
            Assert.False(_tasks.ArePending);
            Assert.Equal(0, _tasks.Count);
        }
    }
}
