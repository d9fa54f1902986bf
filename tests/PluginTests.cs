/*
 * Each test gets a fresh temporary folder holding its own aggro data file. Console output is
 * captured into a buffer, and a Host loads the plug-in with its settings stored beside that file.
 * Tests type the same lines as the example and read back what was printed, the host's objects, the
 * plug-in's static Config or the data file. Restart disposes the host and builds a new one over
 * the same folder, which is how saved settings and flushed measurements are checked. Movement
 * checks rely on the host's step of 0.1 per frame.
 */
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using Dalamud.Game.ClientState.Objects.Types;
using NoBodyPull.Example;
using NoBodyPull.Services;
using Xunit;

// The plug-in keeps its instance, settings and services in static properties.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NoBodyPull.Tests;

/// <summary>
/// Drives the plug-in through the example's host, with the lines a user would type there, over a
/// data file of its own in a fresh folder.
/// </summary>
public sealed class PluginTests : IDisposable
{
    /// <summary>
    /// Title line printed when the overlay window is open and drawn.
    /// </summary>
    private const string Overlay = "== ##NoBodyPullOverlay ==";

    /// <summary>
    /// xUnit builds a new instance for each test, so every test has its own folder, which Dispose
    /// deletes recursively.
    /// </summary>
    private readonly string       dir    = Directory.CreateTempSubdirectory("nbp-").FullName;
    private readonly StringWriter output = new();
    private Host host;

    public PluginTests()
    {
        // Redirected before the first host starts, so load messages are captured too; Run clears
        // the buffer, so those messages can only be read before the first Run.
        Console.SetOut(output);
        // Zone 1 knows Boss (100) and Add (200) and zone 2 only Other (300), each with a range of
        // 10.
        File.WriteAllText(DatPath, "Version 1\n1=100=10=Boss\n1=200=10=Add\n2=300=10=Other\n");
        host = Start();
    }

    public void Dispose()
    {
        host.Dispose();
        Directory.Delete(dir, true);
    }

    private string DatPath => Path.Combine(dir, "AggroDistances.dat");

    /// <summary>
    /// The dll need not exist: its path only places the plug-in's folder, which is where it finds
    /// AggroDistances.dat.
    /// </summary>
    private Host Start() => new(Path.Combine(dir, "NoBodyPull.dll"), Path.Combine(dir, "NoBodyPull.json"));

    private void Restart()
    {
        host.Dispose();
        host = Start();
    }

    /// <summary>Runs the lines as typed into the example and returns what they printed.</summary>
    private string Run(params string[] lines)
    {
        // Clears earlier output, so the returned text holds only what these lines printed.
        output.GetStringBuilder().Clear();
        foreach (var line in lines)
            host.Run(line);
        return output.ToString();
    }

    /// <summary>
    /// Counts whole output lines that start with the given text.
    /// </summary>
    private static int Count(string text, string start) => text.Split('\n').Count(l => l.StartsWith(start));

    // The boss's ring lies 12 from the origin: range 10 past its hitbox of 2.
    private void EnterDuty() => Run("zone 1", "flag BoundByDuty on", "npc 100 0 0 2 Boss");

    /// <summary>Holds W for 3 yalms toward the origin from 14 away; the guard stops the player at about 12.5.</summary>
    private bool WalksIntoRing()
    {
        // Thirty frames at 0.1 would reach 11.0 unguarded; "hold -" then releases every key so
        // later ticks stand still.
        Run("player 0 14", "hold W", "tick 30", "hold -");
        // Only an unguarded walk, which ends at 11.0, gets below 12.
        return host.Player.Position.Z < 12f;
    }

    [Fact]
    public void Load_ReadsTheDataFileAndRegistersBothCommands()
    {
        // The line with only two fields is not counted, which leaves the four loaded entries. The
        // later line for NameId 100 overrides the earlier 10, and 300 belongs to territory 2, so
        // in zone 1 it has no range.
        File.WriteAllText(DatPath, "Version 2\n\n1=100\n1=100=10=Boss\n1=200=7.5\n1=100=12=Boss\n2=300=6=Other\n");
        Restart();

        Assert.Contains("[NoBodyPull] Loaded 4 aggro range entries.", output.ToString());
        // A frame in zone 1 runs first, and the lookups that follow are for that territory.
        Run("zone 1", "tick");
        Assert.Equal(12f, host.Plugin.AggroData.GetAggroRadius(100));
        Assert.Equal(7.5f, host.Plugin.AggroData.GetAggroRadius(200));
        Assert.Null(host.Plugin.AggroData.GetAggroRadius(300));
        Assert.True(host.Commands.ProcessCommand("/nobodypull"));
        Assert.True(host.Commands.ProcessCommand("/nbp"));
    }

    [Fact]
    public void Toggle_FlipsTheGuardAndSurvivesAReload()
    {
        // Extra spaces and capitals around the argument still toggle.
        Assert.Contains("[NoBodyPull] Guard disabled.", Run("/nbp  Toggle "));
        // The disabled state was saved, so the new host loads with the guard off.
        Restart();
        Assert.False(NoBodyPull.Config.IsEnabled);
        Assert.Contains("[NoBodyPull] Guard enabled.", Run("/nobodypull toggle"));
    }

    [Fact]
    public void MainWindow_OpensFromTheCommandAndTheHostsEvents()
    {
        const string title = "== No Body Pull ==";
        Assert.DoesNotContain(title, Run("draw"));
        // A bare /nbp and one with an unknown argument each flip the window between shown and
        // hidden, while both UI events only open it.
        Assert.Contains(title, Run("/nbp", "draw"));
        Assert.DoesNotContain(title, Run("/nbp whatever", "draw"));
        Assert.Contains(title, Run("open config", "draw"));
        Assert.DoesNotContain(title, Run("/nbp", "draw"));
        Assert.Contains(title, Run("open main", "draw"));
    }

    [Fact]
    public void MainWindow_SavesEachCheckboxWhenClickedAndShowsTheDataState()
    {
        // The first draw shows the defaults: guard on, chat warning and overlay off, data loaded.
        var window = Run("/nbp", "draw");
        Assert.Contains("[x] Plugin enabled", window);
        Assert.Contains("[ ] Show chat warning when blocked", window);
        Assert.Contains("[ ] Show aggro-ring debug overlay", window);
        Assert.Contains("Aggro data: loaded", window);

        // The click is taken during the next draw, and the setting is saved then, before any
        // restart.
        Run("click Plugin enabled", "draw");
        Restart();
        Assert.False(NoBodyPull.Config.IsEnabled);
        // Each restart starts with the window closed, so /nbp opens it again before the click can
        // be taken.
        Run("/nbp", "click Show chat warning when blocked", "draw");
        Restart();
        Assert.True(NoBodyPull.Config.ShowChatWarning);
        Run("/nbp", "click Show aggro-ring debug overlay", "draw");
        // Without the data file the next load has no aggro data, while the saved setting still
        // comes back.
        File.Delete(DatPath);
        Restart();
        Assert.True(NoBodyPull.Config.ShowDebugRings);
        Assert.Contains("Aggro data: not loaded", Run("/nbp", "draw"));
    }

    [Fact]
    public void MainWindow_StatusLineFollowsItsOrder()
    {
        // Conditions for several statuses hold at once, and only the first that applies is shown:
        // disabled by user wins over everything else set here.
        Run("/nbp", "/nbp toggle", "zone 1", "npc 100 0 0 2 Boss", "flag BoundByDuty on", "flag InCombat on", "tick");
        Assert.Contains("Status: disabled by user", Run("draw"));
        Run("/nbp toggle", "flag BoundByDuty off", "tick");
        Assert.Contains("Status: not in an instance", Run("draw"));
        Run("flag BoundByDuty on", "tick");
        Assert.Contains("Status: combat started, guard lifted", Run("draw"));
        Run("flag InCombat off", "player 0 14", "hold W", "tick 30");
        // Stopped at z 12.5, the player is 12.5 from the boss's centre, which is 10.5 past its
        // hitbox of 2, against a range of 10.0.
        Assert.Contains("Status: blocking (10.5 / 10.0 yalms)", Run("draw"));
        Run("hold -", "tick");
        Assert.Contains("Status: active, watching for approach", Run("draw"));
    }

    [Fact]
    public void Tick_CombatLiftsTheGuardAndHidesTheOverlayUntilItEnds()
    {
        EnterDuty();
        // Out of combat in a duty, the overlay window is drawn.
        Assert.Contains(Overlay, Run("tick", "draw"));
        Run("flag InCombat on", "player 0 12.9", "hold W", "tick 5");
        // In combat the guard is lifted: five steps of 0.1 from 12.9 reach 12.4, inside the ring.
        Assert.Equal(12.4f, host.Player.Position.Z, 0.01f);
        Assert.DoesNotContain(Overlay, Run("draw"));

        // The first frame out of combat already blocks the step inward.
        Run("flag InCombat off", "tick");
        Assert.Equal(12.4f, host.Player.Position.Z, 0.01f);
        Assert.Contains(Overlay, Run("draw"));
    }

    [Theory]
    [InlineData(true,  "flag BoundByDuty on")]
    [InlineData(true,  "flag BoundByDuty56 on")]
    [InlineData(true,  "flag BoundByDuty95 on")]
    [InlineData(false, "flag BoundByDuty on", "/nbp toggle")]
    [InlineData(false)]
    [InlineData(false, "flag BoundByDuty on", "flag InCombat on")]
    [InlineData(false, "flag BoundByDuty on", "member Tank on")]
    [InlineData(true,  "flag BoundByDuty on", "member Tank off")]
    public void Tick_GuardsOnlyInADutyOutOfCombatWhileEnabled(bool guarded, params string[] lines)
    {
        Run("zone 1", "npc 100 0 0 2 Boss");
        Run(lines);
        // guarded is true when the walk from 14 stops before reaching 12.
        Assert.Equal(guarded, !WalksIntoRing());
    }

    [Fact]
    public void Tick_AZoneChangeReleasesTheGuardAndRebuildsTheAggroTable()
    {
        const string warning = "Chat: [NoBodyPull] Aggro ring reached";
        EnterDuty();
        NoBodyPull.Config.ShowChatWarning = true;
        // The other enemy has no range in zone 1, so only the boss's ring warns here.
        Assert.Equal(1, Count(Run("npc 300 0 0 2 Other", "player 0 14", "hold W", "tick 30"), warning));

        // Zone 2 knows the other enemy on the same spot: walking on into it is a new blocking stretch.
        Assert.Equal(1, Count(Run("zone 2", "tick 2"), warning));
        // Zone 3 knows neither enemy, so nothing stops the walk.
        Run("zone 3");
        Assert.True(WalksIntoRing());
    }

    [Fact]
    public void Guard_StopsThePlayerAtTheRing()
    {
        EnterDuty();
        var walked = Run("player 0 14", "hold W", "tick 30");
        // The tolerance allows about one 0.1 step either side of 12.5.
        Assert.Equal(12.5f, host.Player.Position.Z, 0.11f);
        // The chat warning is off by default, so nothing is printed.
        Assert.DoesNotContain("Aggro ring reached", walked);

        // Turning straight from W to S, with no frame of released keys, walks away.
        var stop = host.Player.Position.Z;
        // Ten frames of S at 0.1 move exactly 1.0 outward.
        Run("hold S", "tick 10");
        Assert.Equal(stop + 1f, host.Player.Position.Z, 0.01f);
    }

    [Theory]
    [InlineData("S")]
    [InlineData("D")]
    public void Guard_NeverBlocksWalkingAwayOrSidewaysEvenInsideTheRing(string key)
    {
        EnterDuty();
        // At 11 from the centre the player is 9 past the hitbox, inside the range of 10, yet ten
        // steps of S or D must still cover 1.0.
        Run("player 0 11", "tick", $"hold {key}", "tick 10");
        Assert.Equal(1f, Vector3.Distance(new Vector3(0, 0, 11), host.Player.Position), 0.01f);
    }

    [Fact]
    public void Guard_IgnoresUnknownDeadAndOwnedNpcs()
    {
        // NameId 999 has no entry in the data file, so it has no ring.
        Run("zone 1", "flag BoundByDuty on", "npc 999 0 0 2 Stranger");
        Assert.True(WalksIntoRing());

        Run("npc 100 0 0 2 Boss");
        // Last picks the boss, which was added after the stranger.
        var boss = host.Objects.OfType<BattleNpc>().Last();
        boss.IsDead = true;
        Assert.True(WalksIntoRing());
        boss.IsDead  = false;
        // Any owner id other than the no-owner value marks the boss as owned, and the guard then
        // skips it.
        boss.OwnerId = 1;
        Assert.True(WalksIntoRing());
    }

    [Fact]
    public void Guard_WarnsOncePerBlockingStretch()
    {
        EnterDuty();
        NoBodyPull.Config.ShowChatWarning = true;
        const string warning = "Chat: [NoBodyPull] Aggro ring reached (10.5 / 10.0 yalms). Blocking inward movement.";
        Assert.Equal(1, Count(Run("player 0 14", "hold W", "tick 30"), warning));
        // After a frame with no key held, pressing W again starts a new stretch and warns once
        // more, this time at 10.4.
        Assert.Equal(1, Count(Run("hold -", "tick", "hold W", "tick 5"), warning.Replace("10.5", "10.4")));
    }

    [Fact]
    public void Overlay_DrawsTheTargetedNpcsRing()
    {
        EnterDuty();
        NoBodyPull.Config.ShowDebugRings = true;
        // The Add at x 40 has a hitbox of 3 plus a range of 10, giving 13; the boss at the origin
        // is not targeted.
        var drawn = Run("npc 200 40 0 3 Add", "target 200", "tick", "draw");

        // Only the target's ring: 13 around its centre, seen from above.
        Assert.Equal(64, Count(drawn, "line "));
        Assert.Equal(62, Count(drawn, "triangle "));
        // The first line runs from 40 + 13 = 53 to (40 + 13·cos(2π/64), 13·sin(2π/64)) = (52.94,
        // 1.27), one of the 64 lines around the ring.
        Assert.Contains("line (53.00, 0.00) (52.94, 1.27)", drawn);
    }

    [Fact]
    public void Overlay_DrawsNothingWithoutATargetOrWithTheSettingOff()
    {
        EnterDuty();
        // The target is set, but the overlay setting is off by default, so no lines are drawn.
        Assert.Equal(0, Count(Run("target 100", "tick", "draw"), "line "));
        NoBodyPull.Config.ShowDebugRings = true;
        Assert.Equal(0, Count(Run("target none", "draw"), "line "));
    }

    [Fact]
    public void DevTool_RecordsAndFlushesMeasurementsThatTheNextLoadReads()
    {
        // The player at z 30 is 27 past the Dummy's hitbox of 3 at the origin and 8 past the
        // Boss's hitbox of 2 at z 20, which are the distances shown in the rows.
        Run("zone 1", "player 0 30", "npc 500 0 0 3 Dummy", "npc 100 0 20 2 Boss", "tick", "/nbp dev");
        // Rows are picked by their territory cell of 1.
        var rows = Run("draw").Split('\n').Where(l => l.Contains(" | 1 | "));
        Assert.Equal(["Boss | 100 | 1 | 8.00 | 10 | ##v100: 8 | [Record##100]", "Dummy | 500 | 1 | 27.00 | — | ##v500: 27 | [Record##500]"], rows);

        // Typing 14 into the Dummy's field replaces its measured 27 before Record takes the value.
        Assert.Contains("Chat: [NoBodyPull] Recorded: Dummy (NameId=500) aggro=14 in territory 1", Run("input ##v500 14", "click Record##500", "draw"));
        Assert.Contains("Pending entries: 0", Run("click Record##100", "draw", "click Clear pending", "draw", "draw"));
        Assert.Contains("Pending entries: 0", Run("click Record##500", "draw", "click Flush to dat file", "draw", "draw"));
        // The flushed entry is appended after the lines already in the file.
        Assert.EndsWith("2=300=10=Other\n1=500=14=Dummy\n", File.ReadAllText(DatPath));

        Restart();
        Run("zone 1", "tick");
        Assert.Equal(14f, host.Plugin.AggroData.GetAggroRadius(500));
    }

    [Fact]
    public void DevTool_FlushesNothingWhenNothingIsPendingAndKeepsTheQueueWhenTheWriteFails()
    {
        output.GetStringBuilder().Clear();
        // A service built with nothing queued returns false and logs a message instead of writing.
        Assert.False(new MeasurementService(host.Plugin.AggroData).FlushToFile(DatPath));
        Assert.Contains("[NoBodyPull] No pending measurements to save.", output.ToString());

        Run("zone 1", "npc 500 0 0 3 Dummy", "tick", "/nbp dev", "click Record##500", "draw");
        File.Delete(DatPath);
        // A folder at the file's path makes the write fail. The queued entry survives, so the
        // flush after the folder is removed saves one.
        Directory.CreateDirectory(DatPath);
        Assert.Contains("[NoBodyPull] Failed to write dat file", Run("click Flush to dat file", "draw"));
        Directory.Delete(DatPath);
        Assert.Contains("Chat: [NoBodyPull] Saved 1 entry", Run("click Flush to dat file", "draw"));
    }

    [Fact]
    public void Dispose_UnhooksTheTickAndTheUiAndRemovesTheCommands()
    {
        EnterDuty();
        Run("/nbp", "tick");
        host.Dispose();
        // Both commands are gone, and the draw prints nothing because the UI hook was removed.
        Assert.Equal("Unknown command: /nbp\nUnknown command: /nobodypull\n", Run("/nbp", "/nobodypull", "draw"));
        // With the tick unhooked, nothing blocks the walk.
        Assert.True(WalksIntoRing());
    }
}
