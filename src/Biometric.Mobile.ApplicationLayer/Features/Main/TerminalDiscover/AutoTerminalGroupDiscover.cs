/*
 * Keeps the most recent connection info for each terminal group and answers lookups by group id.
 * Info comes only from the listener's ConnectionInfoRecieved event, which Initialize subscribes
 * to, so lookups fail until Initialize has run and an event has arrived. Entries are held in a
 * concurrent dictionary keyed by TerminalGroupId, and they are replaced but never removed.
 */
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Models;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;

namespace Biometric.Mobile.ApplicationLayer.Features.Main.TerminalDiscover;

public class AutoTerminalGroupDiscover : ITerminalDiscoverService, IHandler
{
    private readonly ILogger<AutoTerminalGroupDiscover> _logger;
    private readonly IConnectionListener _connectionListener;
    private readonly IPreferencesStorage _preferences;
    private ConcurrentDictionary<Guid, ConnectionInfo> _availableTerminals = new();

    public int Priority => 0;

    public AutoTerminalGroupDiscover(ILogger<AutoTerminalGroupDiscover> logger,
        IConnectionListener connectionListener, IPreferencesStorage preferences)
    {
        _logger = logger;
        _connectionListener = connectionListener;
        _preferences = preferences;
    }

    public Task Initialize(CancellationToken cancellation)
    {
        // Each call adds another subscription, so calling it twice makes each event store the same
        // info twice.
        _connectionListener.ConnectionInfoRecieved += OnConnectionInfoRecieved;
        return Task.CompletedTask;
    }

    public Result<ConnectionInfo> GetCurrentConnectionInfo(Guid terminalGroupId)
    {
        // A known id returns its stored info as a success through the implicit conversion. An
        // unknown id returns a failure whose message contains the id.
        if(_availableTerminals.ContainsKey(terminalGroupId))
            return _availableTerminals[terminalGroupId];

        return Result.Failure<ConnectionInfo>($"No connection info for terminal group id: {terminalGroupId}");
    }

    private void OnConnectionInfoRecieved(ConnectionInfo info)
    {
        _logger.LogInformation("Received terminal connection info: {info}", info);

        // Both branches end with this info stored under its group id, so a second event for group
        // G overwrites the first one.
        if (_availableTerminals.ContainsKey(info.TerminalGroupId))
        { 
            _availableTerminals[info.TerminalGroupId] = info;
        }
        else
        { 
            _availableTerminals.TryAdd(info.TerminalGroupId, info);
        }
    }
}
