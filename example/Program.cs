/*
 * Parses each argument as a byte count and adds the counts one by one into a mutable progress
 * observable, then watches a mapped text form of the running total in three ways. A state
 * persister receives the settled texts, an all-changes enumeration logs each step, and WaitUntil
 * waits for the text to equal the formatted grand total. Main awaits all three before it cancels
 * the persister's token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Draroro.Utils;
using Google.Draroro.Utils.Observables;
using Google.Play.Games.Logging;

namespace Google.Draroro.Example;

/// <summary>
/// Adds up the byte counts given as arguments in an observable, and logs how its state moves.
/// </summary>
internal static class Program
{
    private static readonly Logger _log = Logger.ForEnclosingType();

    private static async Task Main(string[] args)
    {
        // The library holds no log writer: its caller hands one in.
        Logger.AddWriter(new ConsoleLogWriter());
        Logger.AddStandardGlobalFormatHandlers();
        // With no arguments there is nothing to add, so the program logs a usage hint and returns
        // before any observable is built.
        if (args.Length == 0)
        {
            _log.Info($"No byte counts given: try `dotnet run --project example -- 1024 2048 x 1048576`");
            return;
        }

        var byteCounts = new List<long>();
        foreach (var arg in args)
        {
            // An argument that does not parse as a long is logged and left out, so in the sample
            // command "x" is skipped and the total covers 1024 + 2048 + 1048576 = 1051648 bytes.
            if (long.TryParse(arg, out var byteCount))
            {
                byteCounts.Add(byteCount);
            }
            else
            {
                _log.Error($"Not a byte count, skipped: {arg}");
            }
        }

        // The total text is built before any mutation, and every consumer below detects completion
        // by comparing its current text with this string.
        var total = ByteSizeFormatter.SizeSuffix(byteCounts.Sum());
        var progress = new ProgressObservable();
        var doneText = progress.Map(state => ByteSizeFormatter.SizeSuffix(state.Done));

        using var cancellation = new CancellationTokenSource();
        // Completed by the persist callback once the persisted text equals the total, so Main can
        // also wait for the persister to catch up.
        var totalPersisted = new TaskCompletionSource();
        new StatePersister().Run(doneText, text =>
        {
            _log.Info($"Persisted the settled state: {text}");
            if (text == total)
            {
                totalPersisted.TrySetResult();
            }

            return Task.CompletedTask;
        }, cancellation.Token, persistInitialState: true);
        // Started before the mutation loop, so it can observe the changes as they happen rather
        // than only the final state.
        var logging = LogChangesUntilAsync(doneText, total);

        foreach (var byteCount in byteCounts)
        {
            // Each count is added inside its own using scope, on the state handed out by Mutate;
            // the mutation ends when the scope ends.
            using (progress.Mutate(out Progress state))
            {
                state.Done += byteCount;
            }
        }

        // CancellationToken.None means this waits with no limit until the text reaches the total.
        await doneText.WaitUntil(text => text == total, CancellationToken.None);
        _log.Info($"WaitUntil saw the last state: {total}");
        // The logger and the persister finish on their own schedules, so both are awaited before
        // their token is cancelled.
        await Task.WhenAll(logging, totalPersisted.Task);
        cancellation.Cancel();
    }

    /// <summary>
    /// On the first change Previous can be null, which is logged as "nothing"; the loop returns at
    /// the first change whose text equals the total.
    /// </summary>
    private static async Task LogChangesUntilAsync(IAsyncObservable<string> doneText, string total)
    {
        await foreach (StateChange<string> change in doneText.AllChangesAsync())
        {
            _log.Info($"Done: {change.Previous ?? "nothing"} -> {change.Current}");
            if (change.Current == total)
            {
                return;
            }
        }
    }
}

internal sealed record Progress
{
    public long Done { get; set; }
}

internal sealed class ProgressObservable : MutableObservable<Progress>, ICanCloneCurrentStateForMutation<Progress>
{
    public ProgressObservable() : base(new Progress())
    {
    }

    /// <summary>
    /// The empty with expression makes a shallow copy of the current record, so a mutation edits
    /// the copy and not the published state.
    /// </summary>
    public Progress CloneCurrentStateForMutationLocked() => GetCurrentState() with { };
}

internal sealed class ConsoleLogWriter : ILogWriter
{
    public void WriteMessage(ref MessageData message) => Console.WriteLine(message.FormattedMessage);

    public void Flush() => Console.Out.Flush();
}
