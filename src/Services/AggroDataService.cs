/*
 * Loads a text file of territory, name-id and yalms triples into memory and answers per-name aggro
 * range lookups for one territory at a time. LoadFromFile rebuilds the full entry list.
 * OnTerritoryChanged then copies the entries that match a territory into a dictionary keyed by
 * name id. GetAggroRadius reads only that dictionary, so it returns null until OnTerritoryChanged
 * has run for a territory id different from the last one cached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace NoBodyPull.Services;

public class AggroDataService
{
    private readonly record struct AggroEntry(uint TerritoryType, uint BNpcNameId, float AggroYalms);

    private readonly List<AggroEntry> allEntries = new();
    private readonly Dictionary<uint, float> territoryCache = new();
    /// <summary>
    /// Territory whose entries currently fill territoryCache; it starts at 0, so a first call with
    /// territory 0 is treated as unchanged and skipped.
    /// </summary>
    private uint cachedTerritoryId;

    public bool IsLoaded { get; private set; }

    public void LoadFromFile(string filePath)
    {
        // Clearing first means a missing file leaves both collections empty and IsLoaded false.
        IsLoaded = false;
        allEntries.Clear();
        territoryCache.Clear();

        if (!File.Exists(filePath))
        {
            Service.Log.Warning($"[NoBodyPull] AggroDistances.dat not found at {filePath}");
            return;
        }

        try
        {
            foreach (var rawLine in File.ReadAllLines(filePath))
            {
                var line = rawLine.Trim();
                if (string.IsNullOrEmpty(line) || line.StartsWith("Version", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Lines look like 132=4567=12.5. Fields past the third, such as the name
                // FlushToFile writes, are ignored, and malformed lines are skipped silently.
                var parts = line.Split('=');
                if (parts.Length < 3)
                {
                    continue;
                }

                if (!uint.TryParse(parts[0].Trim(), out var territoryType))
                {
                    continue;
                }

                if (!uint.TryParse(parts[1].Trim(), out var bnpcNameId))
                {
                    continue;
                }

                // Invariant culture makes 12.5 parse the same whatever the system locale's decimal
                // separator is.
                if (!float.TryParse(parts[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var yalms))
                {
                    continue;
                }

                allEntries.Add(new AggroEntry(territoryType, bnpcNameId, yalms));
            }

            IsLoaded = true;
            Service.Log.Info($"[NoBodyPull] Loaded {allEntries.Count} aggro range entries.");
        }
        catch (Exception ex)
        {
            // Entries parsed before the failure stay in allEntries, but IsLoaded remains false.
            Service.Log.Error("[NoBodyPull] Failed to load AggroDistances.dat: " + ex.Message);
        }
    }

    public void OnTerritoryChanged(uint territoryId)
    {
        if (territoryId == cachedTerritoryId)
        {
            return;
        }

        cachedTerritoryId = territoryId;
        territoryCache.Clear();

        // A linear scan runs on each territory change; when one name id appears more than once for
        // the territory, the last line in the file wins.
        foreach (var entry in allEntries)
        {
            if (entry.TerritoryType == territoryId)
            {
                territoryCache[entry.BNpcNameId] = entry.AggroYalms;
            }
        }

        Service.Log.Debug($"[NoBodyPull] Aggro cache refreshed for territory {territoryId}: {territoryCache.Count} entries.");
    }

    /// <summary>Returns the aggro range in yalms for the given BNpcName ID in the current territory, or null.</summary>
    public float? GetAggroRadius(uint bnpcNameId)
    {
        return territoryCache.TryGetValue(bnpcNameId, out var range) ? range : null;
    }
}
