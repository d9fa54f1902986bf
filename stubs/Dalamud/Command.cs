// Stands in for the Dalamud host (see README): chat commands, and the manager that routes a typed
// "/command args" line to its handler.
using System.Collections.Generic;
using Dalamud.Plugin.Services;

namespace Dalamud.Game.Command;

public class CommandInfo
{
    public delegate void HandlerDelegate(string command, string arguments);

    public CommandInfo(HandlerDelegate handler) => Handler = handler;

    public HandlerDelegate Handler     { get; }
    public string          HelpMessage { get; set; } = string.Empty;
    public bool            ShowInHelp  { get; set; } = true;
}

public class CommandManager : ICommandManager
{
    private readonly Dictionary<string, CommandInfo> handlers = new();

    public bool AddHandler(string command, CommandInfo info) => handlers.TryAdd(command, info);

    public bool RemoveHandler(string command) => handlers.Remove(command);

    /// <summary>Runs a typed line such as "/nbp toggle"; false when no handler has its command.</summary>
    public bool ProcessCommand(string line)
    {
        var parts = line.Trim().Split(' ', 2);
        if (!handlers.TryGetValue(parts[0], out var info))
            return false;
        info.Handler(parts[0], parts.Length > 1 ? parts[1] : string.Empty);
        return true;
    }
}
