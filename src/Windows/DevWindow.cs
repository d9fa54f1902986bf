/*
 * Measurement tool for building the aggro distance table. Each frame it lists live measurements
 * from the measurement service with their distance to the ring edge. The user picks a whole-yalm
 * value per name id and records it as pending, then flushes pending entries to the dat file or
 * clears them. The dat path arrives through SetDatFilePath after construction. Each name id's edit
 * value is seeded once, from the distance first seen.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Dalamud.Interface.Windowing;
using Dalamud.Bindings.ImGui;
using NoBodyPull.Services;

namespace NoBodyPull.Windows;

/// <summary>
/// Developer measurement tool.  Walk toward a boss until it aggros,
/// then record "ceil(dist)" as its aggro yalms.
/// </summary>
public class DevWindow : Window, IDisposable
{
    private readonly MeasurementService measurementService;
    /// <summary>
    /// Keyed by BNpcNameId and never emptied, so a value typed once stays for that name id even
    /// after the NPC leaves the list.
    /// </summary>
    private readonly Dictionary<uint, int> editValues = new();
    private string datFilePath = string.Empty;

    public DevWindow(MeasurementService measurementService)
        : base("NoBodyPull – Dev / Measurement Tool", ImGuiWindowFlags.None)
    {
        this.measurementService = measurementService;
        SizeConstraints = new WindowSizeConstraints
        {
            MinimumSize = new Vector2(520, 340),
            MaximumSize = new Vector2(860, 640),
        };
        Size = new Vector2(660, 420);
        SizeCondition    = ImGuiCond.FirstUseEver;
        // Escape does not close it; the close button or /nbp dev does.
        RespectCloseHotkey = false;
    }

    public void SetDatFilePath(string path) => datFilePath = path;

    public void Dispose() { }

    public override void Draw()
    {
        ImGui.TextColored(new Vector4(1f, 0.8f, 0.2f, 1f), "Developer Measurement Tool");
        ImGui.SameLine();
        ImGui.TextDisabled("(/nbp dev)");
        ImGui.Separator();
        ImGui.Spacing();

        ImGui.TextWrapped(
            "Walk toward a boss until it aggros you. The 'Ring Dist' column shows your " +
            "live distance to the aggro ring edge. When aggro triggers, note the value, " +
            "round it up to the next integer in the spinner, then press Record.");
        ImGui.Spacing();

        // ---- Live table of nearby boss NPCs ----
        var live = measurementService.GetLiveMeasurements();

        if (live.Count == 0)
        {
            ImGui.TextDisabled("No targetable hostile NPCs nearby.");
        }
        else
        {
            var cols = ImGuiTableFlags.Borders
                     | ImGuiTableFlags.RowBg
                     | ImGuiTableFlags.SizingFixedFit;

            if (ImGui.BeginTable("##meastable", 7, cols))
            {
                ImGui.TableSetupColumn("Name",      ImGuiTableColumnFlags.WidthStretch, 160f);
                ImGui.TableSetupColumn("NameId",    ImGuiTableColumnFlags.WidthFixed,    70f);
                ImGui.TableSetupColumn("Territory", ImGuiTableColumnFlags.WidthFixed,    76f);
                ImGui.TableSetupColumn("Ring Dist", ImGuiTableColumnFlags.WidthFixed,    76f);
                ImGui.TableSetupColumn("Known",     ImGuiTableColumnFlags.WidthFixed,    58f);
                ImGui.TableSetupColumn("Value",     ImGuiTableColumnFlags.WidthFixed,    96f);
                ImGui.TableSetupColumn("Action",    ImGuiTableColumnFlags.WidthFixed,    70f);
                ImGui.TableHeadersRow();

                // Seeds are ceil(max(0, DistToRing)): a distance of 4.2 gives 5, and -1.3 (inside
                // the ring) gives 0.
                foreach (var m in live)
                {
                    // Initialise edit buffer with the ceiling of the current
                    // ring distance.
                    if (!editValues.ContainsKey(m.BNpcNameId))
                        editValues[m.BNpcNameId] = (int)MathF.Ceiling(MathF.Max(0, m.DistToRing));

                    ImGui.TableNextRow();

                    ImGui.TableNextColumn(); ImGui.Text(m.ObjectName);
                    ImGui.TableNextColumn(); ImGui.Text(m.BNpcNameId.ToString());
                    ImGui.TableNextColumn(); ImGui.Text(m.TerritoryId.ToString());

                    ImGui.TableNextColumn();
                    var distCol = m.DistToRing < 3f
                        ? new Vector4(1.0f, 0.3f, 0.3f, 1.0f)   // red  – close to / inside ring
                        : new Vector4(0.9f, 0.9f, 0.9f, 1.0f);   // white – safe distance
                    ImGui.TextColored(distCol, $"{m.DistToRing:F2}");

                    ImGui.TableNextColumn();
                    if (m.KnownRange.HasValue)
                        ImGui.TextColored(new Vector4(0.4f, 1f, 0.4f, 1f), m.KnownRange.Value.ToString());
                    else
                        ImGui.TextDisabled("—");

                    ImGui.TableNextColumn();
                    var ev = editValues[m.BNpcNameId];
                    ImGui.SetNextItemWidth(84f);
                    // InputInt returns true only on an edit. Negatives are clamped to 0 before
                    // storing, and seeds are never negative, so a recorded value is at least 0.
                    if (ImGui.InputInt($"##v{m.BNpcNameId}", ref ev))
                        editValues[m.BNpcNameId] = Math.Max(0, ev);

                    ImGui.TableNextColumn();
                    // Records the spinner value, not the live distance; the ## suffix gives each
                    // name id its own button id while only "Record" is shown.
                    if (ImGui.SmallButton($"Record##{m.BNpcNameId}"))
                        measurementService.RecordMeasurement(m, editValues[m.BNpcNameId]);
                }

                ImGui.EndTable();
            }
        }

        ImGui.Spacing();
        ImGui.Separator();
        ImGui.Spacing();

        // ---- Pending entries + flush ----
        var pending = measurementService.Pending;
        ImGui.Text($"Pending entries: {pending.Count}");

        if (pending.Count > 0)
        {
            if (ImGui.BeginTable("##pendingtable", 4,
                    ImGuiTableFlags.Borders | ImGuiTableFlags.RowBg | ImGuiTableFlags.SizingFixedFit))
            {
                ImGui.TableSetupColumn("Name",        ImGuiTableColumnFlags.WidthStretch);
                ImGui.TableSetupColumn("NameId",      ImGuiTableColumnFlags.WidthFixed, 60f);
                ImGui.TableSetupColumn("Territory",   ImGuiTableColumnFlags.WidthFixed, 68f);
                ImGui.TableSetupColumn("Aggro Yalms", ImGuiTableColumnFlags.WidthFixed, 80f);
                ImGui.TableHeadersRow();

                foreach (var p in pending)
                {
                    ImGui.TableNextRow();
                    ImGui.TableNextColumn(); ImGui.Text(p.ObjectName);
                    ImGui.TableNextColumn(); ImGui.Text(p.BNpcNameId.ToString());
                    ImGui.TableNextColumn(); ImGui.Text(p.TerritoryId.ToString());
                    ImGui.TableNextColumn(); ImGui.Text(p.AggroYalms.ToString());
                }

                ImGui.EndTable();
            }

            ImGui.Spacing();

            // Writes to the path set by the plugin, which is the file it loads at startup.
            if (ImGui.Button("Flush to dat file"))
                measurementService.FlushToFile(datFilePath);

            ImGui.SameLine();

            if (ImGui.Button("Clear pending"))
                measurementService.ClearPending();

            ImGui.Spacing();
            // Shows the full path so the user can find the written file.
            ImGui.TextDisabled($"dat: {datFilePath}");
        }
    }
}
