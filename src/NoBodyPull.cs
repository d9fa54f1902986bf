/*
 * Plugin entry point. It copies the injected Dalamud services into the static Service holder and
 * loads the config. It then loads the aggro distance table from AggroDistances.dat beside the
 * assembly and builds the guard, the measurement service and three windows. On every framework
 * tick, Update resets state when the zone changes. It then releases the guard whenever the plugin
 * is off, the player is outside a duty, or anyone in the party is in combat; only otherwise does
 * it run the guard and open the ring overlay. Windows read Instance, Config, IsInInstance and
 * CombatHasStarted, so the constructor sets the statics before any tick or draw.
 */
using System;
using Dalamud.Game.ClientState.Conditions;
using Dalamud.Game.ClientState.Party;
using Dalamud.Game.ClientState.Objects.Enums;
using Dalamud.Interface.Windowing;
using Dalamud.Plugin;
using Dalamud.Game.Command;
using NoBodyPull.Services;
using NoBodyPull.Windows;

namespace NoBodyPull;

/// <summary>
/// Entry point. Owns all services, windows, the framework tick, and plugin commands.
/// </summary>
public sealed class NoBodyPull : IDalamudPlugin
{
    /// <summary>
    /// Set first in the constructor; NoBodyPullWindow reads AggroData and the state flags through
    /// it.
    /// </summary>
    public static NoBodyPull Instance { get; private set; } = null!;
    /// <summary>
    /// Falls back to a fresh default Config when nothing is saved or the saved object is not a
    /// Config.
    /// </summary>
    public static Config      Config   { get; private set; } = null!;

    public AggroDataService AggroData { get; }

    // Public flags readable (but not writable) by windows
    public bool IsInInstance     { get; private set; }
    /// <summary>
    /// Set true on a duty tick where anyone is in combat. It is cleared on a zone change or on the
    /// next enabled duty tick with nobody in combat; disabled or non-duty ticks leave it unchanged.
    /// </summary>
    public bool CombatHasStarted { get; private set; }

    private string datFilePath = string.Empty;

    /// <summary>
    /// Starts at 0, so the first tick with a player in any nonzero territory runs the zone-change
    /// reset.
    /// </summary>
    private uint lastTerritoryId;

    private const string CommandName = "/nobodypull";
    private const string CommandShortName = "/nbp";

    private readonly MovementGuardService  guardService;
    private readonly MeasurementService    measurementService;
    private readonly NoBodyPullWindow      mainWindow;
    private readonly AggroRingOverlay      ringOverlay;
    private readonly DevWindow             devWindow;
    private readonly WindowSystem          windowSystem;

    public NoBodyPull(
        IDalamudPluginInterface  pluginInterface,
        Dalamud.Plugin.Services.IPluginLog     log,
        Dalamud.Plugin.Services.IFramework     framework,
        Dalamud.Plugin.Services.IClientState   clientState,
        Dalamud.Plugin.Services.ICondition     condition,
        Dalamud.Plugin.Services.IObjectTable   objects,
        Dalamud.Plugin.Services.IKeyState      keyState,
        Dalamud.Plugin.Services.IChatGui       chat,
        Dalamud.Plugin.Services.IGameGui       gameGui,
        Dalamud.Plugin.Services.ICommandManager commands,
        Dalamud.Plugin.Services.IPartyList     party,
        Dalamud.Plugin.Services.ITargetManager targets)
    {
        Instance = this;

        Service.PluginInterface = pluginInterface;
        Service.Log             = log;
        Service.Framework       = framework;
        Service.ClientState     = clientState;
        Service.Condition       = condition;
        Service.Objects         = objects;
        Service.KeyState        = keyState;
        Service.Chat            = chat;
        Service.GameGui         = gameGui;
        Service.Commands        = commands;
        Service.Party           = party;
        Service.Targets         = targets;

        Config   = pluginInterface.GetPluginConfig() as Config ?? new Config();

        AggroData = new AggroDataService();
        // The same path goes to the dev window, so flushed measurements land in the file that is
        // loaded here.
        datFilePath = System.IO.Path.Join(pluginInterface.AssemblyLocation.DirectoryName, "AggroDistances.dat");
        AggroData.LoadFromFile(datFilePath);

        guardService       = new MovementGuardService(AggroData);
        measurementService = new MeasurementService(AggroData);

        windowSystem = new WindowSystem("NoBodyPull");
        mainWindow   = new NoBodyPullWindow(guardService);
        ringOverlay  = new AggroRingOverlay(guardService);
        devWindow    = new DevWindow(measurementService);
        devWindow.SetDatFilePath(datFilePath);

        windowSystem.AddWindow(mainWindow);
        windowSystem.AddWindow(ringOverlay);
        windowSystem.AddWindow(devWindow);

        RegisterCommands();

        // Handlers are hooked only after every service and window exists, because a tick or draw
        // may fire as soon as they are attached.
        Service.Framework.Update  += OnFrameworkUpdate;
        Service.PluginInterface.UiBuilder.Draw         += DrawUI;
        Service.PluginInterface.UiBuilder.OpenConfigUi += OpenConfig;
        // The main-UI and config-UI entries both open the same settings window.
        Service.PluginInterface.UiBuilder.OpenMainUi  += OpenConfig;

        Service.Log.Info("[NoBodyPull] Initialized.");
    }

    public void Dispose()
    {
        // Events are unhooked first so no tick or draw runs against the windows torn down below.
        Service.Framework.Update  -= OnFrameworkUpdate;
        Service.PluginInterface.UiBuilder.Draw         -= DrawUI;
        Service.PluginInterface.UiBuilder.OpenConfigUi -= OpenConfig;
        Service.PluginInterface.UiBuilder.OpenMainUi  -= OpenConfig;

        guardService.Release();

        Service.Commands.RemoveHandler(CommandName);
        Service.Commands.RemoveHandler(CommandShortName);
        windowSystem.RemoveAllWindows();

        mainWindow.Dispose();
        ringOverlay.Dispose();
        devWindow.Dispose();
    }

    private void RegisterCommands()
    {
        // One CommandInfo serves both /nobodypull and /nbp, so they share the handler and help
        // text.
        var info = new CommandInfo(OnCommand)
        {
            HelpMessage = "Open the No Body Pull config window. Subcommands: toggle, dev",
            ShowInHelp  = true
        };
        Service.Commands.AddHandler(CommandName, info);
        Service.Commands.AddHandler(CommandShortName, info);
    }

    private void OnCommand(string command, string args)
    {
        // Args are trimmed and lowercased, so " Toggle " matches toggle; any other text, including
        // none, toggles the main window.
        var sub = args.Trim().ToLowerInvariant();

        switch (sub)
        {
            case "toggle":
                // The flip is saved at once; if this disabled the guard, the next tick releases it
                // and hides the overlay.
                Config.IsEnabled = !Config.IsEnabled;
                Config.Save();
                Service.Chat.Print($"[NoBodyPull] Guard {(Config.IsEnabled ? "enabled" : "disabled")}.");
                break;

            case "dev":
                devWindow.IsOpen = !devWindow.IsOpen;
                break;

            default:
                mainWindow.IsOpen = !mainWindow.IsOpen;
                break;
        }
    }

    private void DrawUI()           => windowSystem.Draw();
    private void OpenConfig()       => mainWindow.IsOpen = true;

    // ------------------------------------------------------------------ //
    // Per-frame tick                                                        //
    // ------------------------------------------------------------------ //

    private void OnFrameworkUpdate(Dalamud.Plugin.Services.IFramework fw)
    {
        // Catching here keeps a failing tick from throwing into the framework; the error is logged
        // and the next frame runs Update again.
        try { Update(); }
        catch (Exception ex)
        {
            Service.Log.Error($"[NoBodyPull] Framework update error: {ex}");
        }
    }

    private void Update()
    {
        var localPlayer = Service.Objects.LocalPlayer;
        if (localPlayer is null)
            return; // Not logged in

        // --- Zone change detection — must run before every early return below
        //     so that plugin reload, teleport-while-disabled, etc. all reset state.
        uint territoryId = Service.ClientState.TerritoryType;
        if (territoryId != lastTerritoryId)
        {
            lastTerritoryId = territoryId;
            CombatHasStarted = false;
            guardService.Release();
            // AggroData gets every new territory id, including when moving into a zone that is not
            // a duty.
            AggroData.OnTerritoryChanged(territoryId);
        }

        // --- Instance detection: BoundByDuty (34), BoundByDuty56 (56), BoundByDuty95 (95)
        // These are ClientState conditions, not BattleChara StatusFlags.
        IsInInstance = Service.Condition[ConditionFlag.BoundByDuty] ||
                       Service.Condition[ConditionFlag.BoundByDuty56] ||
                       Service.Condition[ConditionFlag.BoundByDuty95];

        // While disabled or outside a duty, the guard is released and the overlay hidden on every
        // tick.
        if (!Config.IsEnabled || !IsInInstance)
        {
            guardService.Release();
            ringOverlay.IsOpen = false;
            return;
        }

        // --- Combat-start detection
        if (IsAnyCombatantInCombat())
        {
            // Combat by anyone lifts the guard for the rest of the pull: release it, hide the
            // overlay and skip the guard update this tick.
            CombatHasStarted = true;
            guardService.Release();
            ringOverlay.IsOpen = false;
            return;
        }
        if (CombatHasStarted)
        {
            // Combat ended.
            CombatHasStarted = false;
        }

        // --- Movement guard ---------------------------------------------
        guardService.Update(Config.ShowChatWarning);
        // The overlay opens whenever the guard runs; it draws rings only if ShowDebugRings is set
        // and a target matches a threat.
        ringOverlay.IsOpen = true;
    }

    /// <summary>
    /// Checks the local player's InCombat condition first, then each party member's StatusFlags.
    /// Members whose GameObject is not an ICharacter are skipped, so with an empty party only the
    /// local condition counts.
    /// </summary>
    private static bool IsAnyCombatantInCombat()
    {
        // Local player in combat.
        if (Service.Condition[ConditionFlag.InCombat])
            return true;

        // Any party member in combat.
        foreach (var member in Service.Party)
        {
            if (member.GameObject is not Dalamud.Game.ClientState.Objects.Types.ICharacter chara) continue;
            if (chara.StatusFlags.HasFlag(StatusFlags.InCombat))
                return true;
        }
        return false;
    }
}
