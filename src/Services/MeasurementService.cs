/*
 * Snapshots qualifying battle NPCs around the local player with their distance to the edge of
 * their hitbox and any range AggroDataService already knows. The flow is GetLiveMeasurements for
 * display, then RecordMeasurement with an integer range chosen by the caller, then FlushToFile.
 * FlushToFile appends lines in the same equals-separated layout that AggroDataService.LoadFromFile
 * parses. Known ranges come from AggroDataService's per-territory cache, so they depend on
 * OnTerritoryChanged having run for the current territory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using Dalamud.Game.ClientState.Objects.Enums;
using Dalamud.Game.ClientState.Objects.SubKinds;
using Dalamud.Game.ClientState.Objects.Types;

namespace NoBodyPull.Services;

/// <summary>
/// Collects measured aggro distances of nearby enemies in a pending queue
/// and appends them to a .dat file on request.
/// </summary>
public class MeasurementService
{
    private readonly AggroDataService aggroData;

    /// <summary>
    /// Exposes the live queue itself rather than a copy, so it reflects later adds and clears.
    /// </summary>
    public IReadOnlyList<PendingEntry> Pending => pending;

    public record PendingEntry(uint TerritoryId, uint BNpcNameId, int AggroYalms, string ObjectName);

    private readonly List<PendingEntry> pending = new();

    public MeasurementService(AggroDataService aggroData)
    {
        this.aggroData = aggroData;
    }

    public record LiveMeasurement(
        string ObjectName,
        uint BNpcNameId,
        uint TerritoryId,
        float HitboxRadius,
        float DistToRing,
        float? KnownRange);

    /// <summary>Returns all currently targetable, ownerless BattleNpcs, sorted nearest first.</summary>
    public List<LiveMeasurement> GetLiveMeasurements()
    {
        var player = Service.Objects.LocalPlayer;
        if (player == null)
        {
            return new List<LiveMeasurement>();
        }

        var result = new List<LiveMeasurement>();
        var playerPos = player.Position;
        // Read once so every measurement in this snapshot carries the same territory id.
        var territoryId = Service.ClientState.TerritoryType;

        foreach (var obj in Service.Objects)
        {
            if (obj is not IBattleNpc bnpc)
            {
                continue;
            }

            if (obj is IPlayerCharacter)
            {
                continue;
            }

            // Only objects whose OwnerId equals 0xE0000000 pass, and only if they are also alive,
            // valid, targetable and of the BattleNpc kind.
            if (bnpc.OwnerId != 0xE0000000 ||
                bnpc.IsDead ||
                !bnpc.IsValid() ||
                bnpc.ObjectKind != ObjectKind.BattleNpc ||
                !bnpc.IsTargetable)
            {
                continue;
            }

            // Distance is horizontal only, since Y is ignored, and subtracting the hitbox radius
            // measures to its edge. For example, a player at X=0,Z=0 and an NPC at X=3,Z=4 with
            // radius 2 give 5-2=3; a negative value means the player is inside the hitbox.
            var dx = playerPos.X - bnpc.Position.X;
            var dz = playerPos.Z - bnpc.Position.Z;
            var distToRing = MathF.Sqrt(dx * dx + dz * dz) - bnpc.HitboxRadius;

            var knownRange = aggroData.GetAggroRadius(bnpc.NameId);

            result.Add(new LiveMeasurement(
                ObjectName: bnpc.Name.TextValue,
                BNpcNameId: bnpc.NameId,
                TerritoryId: territoryId,
                HitboxRadius: bnpc.HitboxRadius,
                DistToRing: distToRing,
                KnownRange: knownRange));
        }

        result.Sort((a, b) => a.DistToRing.CompareTo(b.DistToRing));

        return result;
    }

    public void RecordMeasurement(LiveMeasurement measurement, int aggroYalms)
    {
        // The yalms value comes from the caller, not from DistToRing; the measurement supplies
        // only the ids and the name.
        pending.Add(new PendingEntry(
            measurement.TerritoryId,
            measurement.BNpcNameId,
            aggroYalms,
            measurement.ObjectName));

        Service.Chat.Print($"[NoBodyPull] Recorded: {measurement.ObjectName} (NameId={measurement.BNpcNameId}) aggro={aggroYalms} in territory {measurement.TerritoryId}");
    }

    public void ClearPending()
    {
        pending.Clear();
    }

    /// <summary>Appends all pending entries to the .dat file. Returns true on success.</summary>
    public bool FlushToFile(string datFilePath)
    {
        if (pending.Count == 0)
        {
            Service.Chat.Print("[NoBodyPull] No pending measurements to save.");
            return false;
        }

        try
        {
            // Yalms are written as whole numbers, and the trailing name is ignored by the loader,
            // which reads only the first three fields.
            var lines = pending.Select(e => $"{e.TerritoryId}={e.BNpcNameId}={e.AggroYalms}={e.ObjectName}").ToList();

            File.AppendAllLines(datFilePath, lines);
            Service.Chat.Print($"[NoBodyPull] Saved {lines.Count} entr{(lines.Count == 1 ? "y" : "ies")} to {datFilePath}");

            // The queue is cleared only after a successful append, so a failed write keeps it for
            // another attempt.
            pending.Clear();
            return true;
        }
        catch (Exception ex)
        {
            Service.Log.Error("[NoBodyPull] Failed to write dat file: " + ex.Message);
            return false;
        }
    }
}
