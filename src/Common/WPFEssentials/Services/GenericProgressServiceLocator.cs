/*
 * Keeps at most one progress service and one cancellation service per Type, in concurrent
 * dictionaries. It creates them on request and lets callers look them up or remove them by that
 * key.
 */
using System;
using System.Collections.Concurrent;

using Alreto.Common.WPFEssentials.Cancellation;
using Alreto.Common.WPFEssentials.Extendables;

namespace Alreto.Common.WPFEssentials.Services;
internal class GenericProgressServiceLocator : IProgressServiceLocator
{
    private readonly ConcurrentDictionary<Type, IProgressService> _progressDictionary;
    private readonly ConcurrentDictionary<Type, ICancellationService> _cancellationDictionary;

    public GenericProgressServiceLocator()
    {
        _progressDictionary = new();
        _cancellationDictionary = new();
    }

    /// <summary>
    /// Returns true if a service already exists for the type. The lookup and the add are separate
    /// steps, so when two threads race for a new type, the one whose TryAdd loses gets false.
    /// </summary>
    public bool CreateCancellationService(Type t)
    {
        var exists = _cancellationDictionary.TryGetValue(t, out ICancellationService? _);

        if (exists == true)
            return true;
        else
            return _cancellationDictionary.TryAdd(t, new CancellationService());
    }

    /// <summary>
    /// An existing entry is kept as it is: the new callbacks are ignored, yet true is still
    /// returned.
    /// </summary>
    public bool CreateProgressService(Type t, Action activateAction, Action deactivateAction, Action makeCancellable, Action<UpdatableProgress> reportAction)
    {
        var exists = _progressDictionary.TryGetValue(t, out IProgressService? _);

        if (exists == true)
            return true;
        else
            return _progressDictionary.TryAdd(t, new GenericProgressService(activateAction, deactivateAction, makeCancellable, reportAction));
    }

    /// <summary>
    /// Returns null when nothing is registered for the type.
    /// </summary>
    public ICancellationService? GetCancellationService(Type t)
    {
        _ = _cancellationDictionary.TryGetValue(t, out ICancellationService? cancellationService);

        return cancellationService;
    }

    /// <summary>
    /// Returns null when nothing is registered for the type.
    /// </summary>
    public IProgressService? GetProgressService(Type t)
    {
        _ = _progressDictionary.TryGetValue(t, out IProgressService? progressService);

        return progressService;
    }

    /// <summary>
    /// Returns false when no entry existed for the type.
    /// </summary>
    public bool RemoveCancellationService(Type t)
    {
        return _cancellationDictionary.TryRemove(t, out _);
    }

    public bool RemoveProgressService(Type t)
    {
        return _progressDictionary.TryRemove(t, out _);
    }
}
