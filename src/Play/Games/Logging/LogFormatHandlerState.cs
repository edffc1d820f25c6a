using System;
using System.Collections.Concurrent;
using Google.Draroro.Utils;

namespace Google.Play.Games.Logging;

/// <summary>
/// Keeps per-instance handlers and a process-wide set. Lookup is by exact runtime type, instance
/// map before global; only Exception handlers reach derived types.
/// </summary>
internal class LogFormatHandlerState
{
    /// A dictionary of type to LogFormatHandler with which objects of that type should be logged.
    private readonly ConcurrentDictionary<Type, ILogFormatHandler> _formatToHandlers = [];

    internal void AddLocalFormatHandler(ILogFormatHandler handler)
    {
        AddFormatHandler(handler, _formatToHandlers);
    }
    
    internal static void AddGlobalFormatHandler(ILogFormatHandler handler)
    {
        AddFormatHandler(handler, _globalFormatToHandlers);
    }

    internal static void ClearGlobalHandlers()
    {
        // This also drops derived exception types cached here by SearchForHandler.
        _globalFormatToHandlers.Clear();
    }
    
    private static void AddFormatHandler(ILogFormatHandler handler,
        ConcurrentDictionary<Type, ILogFormatHandler> formatToHandlers)
    {
        Require.NotNull(handler);
        // GetType never returns an interface, so a handler keyed by one could never be found.
        Require.False(handler.Type.IsInterface, 
            $"{handler.Type} is an interface. Interfaces cannot be custom format types");
        if (!formatToHandlers.TryAdd(handler.Type, handler))
        {
            // SearchForHandler caches the Exception handler under derived types; such an entry gives way.
            var registered = formatToHandlers[handler.Type];
            // A repeat of the same handler, or a slot held by a cached Exception handler, is
            // replaced; a different handler for the same type fails the check.
            Require.True(registered == handler || registered.Type != handler.Type,
                $"{handler.Type} has a registered handler");
            formatToHandlers[handler.Type] = handler;
        }
    }
    
    /// A static dictionary of type to LogFormatHandler with which objects of that type should be logged.
    private static readonly ConcurrentDictionary<Type, ILogFormatHandler>
        _globalFormatToHandlers = [];

    internal ILogFormatHandler? SearchForHandler(object? o)
    {
        // Null has no runtime type, so no handler applies.
        if (o == null)
        {
            return null;
        }
        if (_formatToHandlers.TryGetValue(o.GetType(), out var customLogFormatHandler)) 
        {
            return customLogFormatHandler;
        }
        if (_globalFormatToHandlers.TryGetValue(o.GetType(), out customLogFormatHandler)) 
        {
            return customLogFormatHandler;
        }
        if (o is Exception)
        {
            // This uses something like Automatic Type casting, but because it happens once for a
            // given type, it's performed here and cached to avoid the cost in future lookups.
            if (_formatToHandlers.TryGetValue(typeof(Exception), out customLogFormatHandler)) 
            {
                // Later lookups of this exact type hit the first check; this cached entry is not
                // refreshed if the Exception handler is replaced afterwards.
                _formatToHandlers[o.GetType()] = customLogFormatHandler;
                return customLogFormatHandler;
            }
            if (_globalFormatToHandlers.TryGetValue(typeof(Exception), out customLogFormatHandler)) 
            {
                _globalFormatToHandlers[o.GetType()] = customLogFormatHandler;
                return customLogFormatHandler;
            }
        }
        return null;
    }
}
