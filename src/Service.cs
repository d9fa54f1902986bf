/*
 * Static holder for the Dalamud services the plugin entry point receives by injection, letting
 * windows and services reach them without passed references. Every property starts as null! and is
 * filled near the top of the NoBodyPull constructor. Reading one before that constructor has run
 * yields null.
 */
using Dalamud.Game.ClientState.Conditions;
using Dalamud.Game.ClientState.Objects;
using Dalamud.Game.ClientState.Party;
using Dalamud.Plugin;
using Dalamud.Plugin.Services;

namespace NoBodyPull;

/// <summary>Dalamud service container – populated in <see cref="NoBodyPull"/> constructor.</summary>
internal static class Service
{
    internal static IDalamudPluginInterface PluginInterface { get; set; } = null!;
    internal static IPluginLog        Log              { get; set; } = null!;
    internal static IFramework        Framework        { get; set; } = null!;
    internal static IClientState      ClientState      { get; set; } = null!;
    internal static ICondition        Condition        { get; set; } = null!;
    internal static IObjectTable      Objects          { get; set; } = null!;
    internal static IKeyState         KeyState         { get; set; } = null!;
    internal static IChatGui          Chat             { get; set; } = null!;
    internal static IGameGui          GameGui          { get; set; } = null!;
    internal static ICommandManager   Commands         { get; set; } = null!;
    internal static IPartyList        Party            { get; set; } = null!;
    internal static ITargetManager    Targets          { get; set; } = null!;
}
