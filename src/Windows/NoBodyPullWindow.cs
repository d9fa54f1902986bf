/*
 * Settings and status window. Each checkbox writes straight into the shared static Config and
 * saves on every change. The window also reports whether the aggro table loaded and shows a status
 * line. The status checks the plugin's flags in the same order Update does: disabled, outside a
 * duty, combat, then the guard's blocking state. The line therefore shows whichever condition
 * stopped the guard on the last tick.
 */
using Dalamud.Bindings.ImGui;
using Dalamud.Interface;
using Dalamud.Interface.Windowing;
using NoBodyPull.Services;
using System;
using System.Numerics;

namespace NoBodyPull.Windows;

public class NoBodyPullWindow : Window, IDisposable
{
    private readonly MovementGuardService guardService;

    public NoBodyPullWindow(MovementGuardService guardService)
        : base("No Body Pull", ImGuiWindowFlags.None)
    {
        this.guardService = guardService;

        SizeConstraints = new WindowSizeConstraints
        {
            MinimumSize = new Vector2(320, 200),
            MaximumSize = new Vector2(500, 400),
        };

        Size = new Vector2(360, 230);
        SizeCondition = ImGuiCond.FirstUseEver;
        RespectCloseHotkey = false;
    }

    public void Dispose()
    {
    }

    public override void Draw()
    {
        // Any exception while drawing is logged and shown in red inside the window instead of
        // escaping the draw call.
        try
        {
            DrawContent();
        }
        catch (Exception ex)
        {
            Service.Log.Error($"[NoBodyPull] Error drawing window: {ex}");
            ImGui.TextColored(new Vector4(1f, 0f, 0f, 1f), $"Error: {ex.Message}");
        }
    }

    private void DrawContent()
    {
        var config = NoBodyPull.Config;

        ImGui.PushStyleColor(ImGuiCol.Text, new Vector4(0.5f, 0.9f, 0.5f, 1.0f));
        ImGui.Text("No Body Pull");
        ImGui.PopStyleColor();
        ImGui.SameLine();
        ImGui.TextDisabled("v1.0");

        ImGui.Spacing();
        ImGui.TextWrapped("Prevents accidentally walking into boss aggro range before a pull.");
        ImGui.Separator();
        ImGui.Spacing();

        var isEnabled = config.IsEnabled;
        // Checkbox edits a local copy and returns true only on a click, so Save runs once per
        // change rather than every frame.
        if (ImGui.Checkbox("Plugin enabled", ref isEnabled))
        {
            config.IsEnabled = isEnabled;
            config.Save();
        }

        ImGui.Spacing();

        // This only reports load state; the plugin can still be enabled without a table.
        if (NoBodyPull.Instance.AggroData.IsLoaded)
        {
            ImGui.TextColored(new Vector4(0.3f, 1f, 0.3f, 1f), "Aggro data: loaded");
        }
        else
        {
            ImGui.TextColored(new Vector4(1f, 0.6f, 0.2f, 1f), "Aggro data: not loaded (movement guard inactive for unknown entries)");
        }

        ImGui.Spacing();

        var showChat = config.ShowChatWarning;
        if (ImGui.Checkbox("Show chat warning when blocked", ref showChat))
        {
            config.ShowChatWarning = showChat;
            config.Save();
        }

        var showRings = config.ShowDebugRings;
        if (ImGui.Checkbox("Show aggro-ring debug overlay", ref showRings))
        {
            config.ShowDebugRings = showRings;
            config.Save();
        }
        ImGui.SameLine();
        ImGui.TextDisabled("(draws the ring you cannot cross)");

        ImGui.Spacing();
        ImGui.Separator();
        ImGui.Spacing();

        DrawStatus();
    }

    private void DrawStatus()
    {
        var plugin = NoBodyPull.Instance;
        var config = NoBodyPull.Config;

        if (!config.IsEnabled)
        {
            ImGui.TextDisabled("Status: disabled by user");
            return;
        }

        if (!plugin.IsInInstance)
        {
            ImGui.TextDisabled("Status: not in an instance");
            return;
        }

        // Checked before blocking, since during combat Update releases the guard and skips its
        // update.
        if (plugin.CombatHasStarted)
        {
            ImGui.TextColored(new Vector4(0.8f, 0.8f, 0.2f, 1f), "Status: combat started, guard lifted");
            return;
        }

        // Shows the nearest distance against the radius in use, to one decimal, for example "18.3
        // / 20.0 yalms".
        if (guardService.IsCurrentlyBlocking)
        {
            ImGui.TextColored(
                new Vector4(1f, 0.3f, 0.3f, 1f),
                $"Status: blocking ({guardService.LastNearestDistance:F1} / {guardService.LastUsedRadius:F1} yalms)");
        }
        else
        {
            ImGui.TextColored(new Vector4(0.3f, 1f, 0.3f, 1f), "Status: active, watching for approach");
        }
    }
}
