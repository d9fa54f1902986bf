/*
 * Parses each typed line by its first word and either hands slash commands to the command manager
 * or writes straight into the services the plug-in was given: zone, condition flags, positions,
 * party members, target, held keys, and queued widget clicks or values. The plug-in sees these
 * changes only when a frame or a UI draw is raised, so "hold W" does nothing until "tick", and
 * "click" waits for "draw". Tick presses the held keys, runs the plug-in's update, then moves the
 * player for each key still pressed, so a key the update set to zero moves nothing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Numerics;
using Dalamud.Bindings.ImGui;
using Dalamud.Game.ClientState.Conditions;
using Dalamud.Game.ClientState.Keys;
using Dalamud.Game.ClientState.Objects;
using Dalamud.Game.ClientState.Objects.Enums;
using Dalamud.Game.ClientState.Objects.SubKinds;
using Dalamud.Game.ClientState.Objects.Types;
using Dalamud.Game.ClientState.Party;
using Dalamud.Game.Command;
using Dalamud.Plugin;
using Dalamud.Plugin.Services;

namespace NoBodyPull.Example;

/// <summary>
/// The host's part, played with the stand-in services of stubs/Dalamud: it constructs the plug-in as
/// the host's loader would and turns each typed line into what the game or the player would do.
/// </summary>
public sealed class Host : IDisposable
{
    /// <summary>
    /// Distance moved per pressed key per frame: ten frames of one key move 1.0, and thirty move
    /// 3.0.
    /// </summary>
    private const float Step = 0.1f;

    // W walks toward -Z, S toward +Z, A toward -X, D toward +X.
    private static readonly (VirtualKey Key, Vector3 Direction)[] MovementKeys =
        [(VirtualKey.W, -Vector3.UnitZ), (VirtualKey.A, -Vector3.UnitX), (VirtualKey.S, Vector3.UnitZ), (VirtualKey.D, Vector3.UnitX)];

    public DalamudPluginInterface PluginInterface { get; }
    public Framework              Framework       { get; } = new();
    public ClientState            ClientState     { get; } = new();
    public Condition              Condition       { get; } = new();
    public ObjectTable            Objects         { get; } = new();
    public KeyState               KeyState        { get; } = new();
    public CommandManager         Commands        { get; } = new();
    public PartyList              Party           { get; } = new();
    public TargetManager          Targets         { get; } = new();
    public PlayerCharacter        Player          { get; } = new() { Name = new("You") };
    public NoBodyPull             Plugin          { get; }

    /// <summary>
    /// Tick only checks whether a key's letter appears in this string, so "hold -" or any word
    /// without W, A, S or D releases every key.
    /// </summary>
    private string heldKeys = string.Empty;

    public Host(string assemblyPath, string settingsPath)
    {
        PluginInterface     = new DalamudPluginInterface(assemblyPath, settingsPath);
        // Set before the plug-in is constructed, so the player is already first in the object
        // table when the plug-in first reads it.
        Objects.LocalPlayer = Player;
        Plugin = new NoBodyPull(
            PluginInterface, new PluginLog(), Framework, ClientState, Condition, Objects, KeyState,
            new ChatGui(), new GameGui(), Commands, Party, Targets);
    }

    public void Dispose() => Plugin.Dispose();

    public void Run(string line)
    {
        // Runs of spaces count as one separator, so "npc 100  0 0 2 Boss" still gives six words.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return;

        switch (words[0])
        {
            // Any first word starting with a slash sends the whole line to the command manager,
            // which finds the handler by that first word.
            case var command when command.StartsWith('/'):
                if (!Commands.ProcessCommand(line))
                    Console.WriteLine($"Unknown command: {command}");
                break;
            case "zone":
                // Arguments are not checked: a missing word throws IndexOutOfRangeException and a
                // bad number throws FormatException out of Run.
                ClientState.TerritoryType = ushort.Parse(words[1]);
                break;
            case "flag":
                // Flag names match ConditionFlag case-insensitively, so "boundbyduty" works; any
                // third word other than "on" clears the flag.
                Condition[Enum.Parse<ConditionFlag>(words[1], true)] = words[2] == "on";
                break;
            case "player":
                // Positions are x then z on the ground plane with y left at 0, so "player 0 14"
                // stands 14 from the origin along +Z.
                Player.Position = new Vector3(Number(words[1]), 0, Number(words[2]));
                break;
            case "npc":
                // Each npc line adds a new object, even for a NameId already present. The name is
                // every word after the hitbox, so "npc 100 0 0 2 Big Boss" is named Big Boss.
                Objects.Add(new BattleNpc
                {
                    NameId       = uint.Parse(words[1]),
                    Position     = new Vector3(Number(words[2]), 0, Number(words[3])),
                    HitboxRadius = Number(words[4]),
                    Name         = new(string.Join(' ', words[5..])),
                });
                break;
            case "member":
                // A member is looked up by name among party members whose object is a player
                // character, so a second line for the same name only changes its flags.
                var member = Party.Select(m => m.GameObject).OfType<PlayerCharacter>().FirstOrDefault(c => c.Name.TextValue == words[1]);
                if (member == null)
                {
                    member = new PlayerCharacter { Name = new(words[1]) };
                    Party.Add(new PartyMember(member));
                }
                // Assigns the whole flag set, so "off" leaves the member with no status flags at
                // all.
                member.StatusFlags = words[2] == "on" ? StatusFlags.InCombat : 0;
                break;
            case "target":
                // The first character with that NameId becomes the target; an unknown id gives
                // null, as "none" does.
                Targets.Target = words[1] == "none" ? null : Objects.OfType<ICharacter>().FirstOrDefault(c => c.NameId == uint.Parse(words[1]));
                break;
            case "hold":
                heldKeys = words[1].ToUpperInvariant();
                break;
            case "tick":
                Tick(words.Length > 1 ? int.Parse(words[1]) : 1);
                break;
            case "draw":
                PluginInterface.UiBuilder.RaiseDraw();
                break;
            case "click":
                // The label is everything after "click " with its spaces kept, so "click Plugin
                // enabled" queues the label "Plugin enabled".
                ImGui.QueueClick(line.Trim()[(words[0].Length + 1)..]);
                break;
            case "input":
                // The last word is the value and the words before it form the label, as in "input
                // ##v500 14".
                ImGui.QueueInput(string.Join(' ', words[1..^1]), int.Parse(words[^1]));
                break;
            case "open":
                // "open config" raises the config event; any other second word raises the main
                // one.
                if (words[1] == "config")
                    PluginInterface.UiBuilder.RaiseOpenConfigUi();
                else
                    PluginInterface.UiBuilder.RaiseOpenMainUi();
                break;
            default:
                Console.WriteLine($"Unknown line: {line}");
                break;
        }
    }

    /// <summary>
    /// Each frame the held keys are pressed, the frame's Update runs, and then every key the
    /// plug-in left pressed moves the player one step.
    /// </summary>
    private void Tick(int frames)
    {
        for (var i = 0; i < frames; i++)
        {
            // Keys are set afresh every frame from heldKeys, so a key that the update zeroed in
            // the previous frame is pressed again, and the update must decide anew.
            foreach (var (key, _) in MovementKeys)
                KeyState.SetRawValue(key, heldKeys.Contains(key.ToString()) ? 1 : 0);

            Framework.RaiseUpdate();

            // Directions add up, so W and D held together move 0.1 toward -Z and 0.1 toward +X in
            // each frame.
            foreach (var (key, direction) in MovementKeys)
            {
                if (KeyState.GetRawValue(key) != 0)
                    Player.Position += direction * Step;
            }
        }

        // Invariant formatting keeps a dot as the decimal point whatever the current culture.
        Console.WriteLine(FormattableString.Invariant($"Player at {Player.Position.X:F2}, {Player.Position.Z:F2}"));
    }

    /// <summary>
    /// Invariant culture, so "12.9" parses as 12.9 whatever the machine's locale.
    /// </summary>
    private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);
}
