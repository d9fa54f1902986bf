// Stands in for the Dalamud host (see README): the services handed to the plug-in, each a plain
// working class that whoever plays the host sets and raises; chat and log print to the console.
using System;
using System.Collections.Generic;
using System.Numerics;
using Dalamud.Game.ClientState.Conditions;
using Dalamud.Game.ClientState.Keys;
using Dalamud.Game.ClientState.Objects.SubKinds;
using Dalamud.Game.ClientState.Objects.Types;
using Dalamud.Game.ClientState.Party;
using Dalamud.Game.Command;

namespace Dalamud.Plugin.Services;

public interface IPluginLog
{
    void Info(string message);
    void Warning(string message);
    void Error(string message);
    void Debug(string message);
}

public interface IFramework
{
    event Action<IFramework>? Update;
}

public interface IClientState
{
    ushort TerritoryType { get; }
}

public interface ICondition
{
    bool this[ConditionFlag flag] { get; }
}

public interface IObjectTable : IEnumerable<IGameObject>
{
    IPlayerCharacter? LocalPlayer { get; }
}

public interface IKeyState
{
    int GetRawValue(VirtualKey key);
    void SetRawValue(VirtualKey key, int value);
}

public interface IChatGui
{
    void Print(string message);
}

public interface IGameGui
{
    bool WorldToScreen(Vector3 worldPos, out Vector2 screenPos);
}

public interface ICommandManager
{
    bool AddHandler(string command, CommandInfo info);
    bool RemoveHandler(string command);
}

public interface IPartyList : IEnumerable<IPartyMember>
{
}

public interface ITargetManager
{
    IGameObject? Target { get; }
}

public class PluginLog : IPluginLog
{
    public void Info(string message)    => Console.WriteLine($"Info: {message}");
    public void Warning(string message) => Console.WriteLine($"Warning: {message}");
    public void Error(string message)   => Console.WriteLine($"Error: {message}");
    public void Debug(string message)   => Console.WriteLine($"Debug: {message}");
}

public class Framework : IFramework
{
    public event Action<IFramework>? Update;

    /// <summary>One game frame.</summary>
    public void RaiseUpdate() => Update?.Invoke(this);
}

public class ClientState : IClientState
{
    public ushort TerritoryType { get; set; }
}

public class Condition : ICondition
{
    private readonly HashSet<ConditionFlag> raised = [];

    public bool this[ConditionFlag flag]
    {
        get => raised.Contains(flag);
        set { if (value) raised.Add(flag); else raised.Remove(flag); }
    }
}

public class KeyState : IKeyState
{
    private readonly Dictionary<VirtualKey, int> rawValues = [];

    public int GetRawValue(VirtualKey key) => rawValues.GetValueOrDefault(key);

    public void SetRawValue(VirtualKey key, int value) => rawValues[key] = value;
}

public class ChatGui : IChatGui
{
    public void Print(string message) => Console.WriteLine($"Chat: {message}");
}

public class GameGui : IGameGui
{
    /// <summary>A top-down view: the screen's x and y are the world's x and z.</summary>
    public bool WorldToScreen(Vector3 worldPos, out Vector2 screenPos)
    {
        // Always true here, while Dalamud's WorldToScreen projects through the game camera and
        // returns false for a point that is off screen.
        screenPos = new Vector2(worldPos.X, worldPos.Z);
        return true;
    }
}

public class TargetManager : ITargetManager
{
    public IGameObject? Target { get; set; }
}
