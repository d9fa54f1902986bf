using System;
using System.Numerics;
using Dalamud.Interface.Windowing;
using Dalamud.Bindings.ImGui;
using Dalamud.Game.ClientState.Objects.Types;
using NoBodyPull.Services;

namespace NoBodyPull.Windows;

/// <summary>
/// Debug overlay: draws the aggro rings of the targeted boss tracked by
/// the movement guard.
/// Enable via Settings → Debug Overlay.
/// </summary>
public class AggroRingOverlay : Window, IDisposable
{
    /// <summary>
    /// Read every frame; only the guard's current threats are drawn.
    /// </summary>
    private readonly MovementGuardService guardService;
    private const int Segments = 64;

    public AggroRingOverlay(MovementGuardService guardService) 
        : base("##NoBodyPullOverlay",
               ImGuiWindowFlags.NoTitleBar |
               ImGuiWindowFlags.NoResize |
               ImGuiWindowFlags.NoMove |
               ImGuiWindowFlags.NoScrollbar |
               ImGuiWindowFlags.NoCollapse |
               ImGuiWindowFlags.NoBackground |
               ImGuiWindowFlags.NoMouseInputs |
               ImGuiWindowFlags.NoSavedSettings |
               ImGuiWindowFlags.NoBringToFrontOnFocus |       // don't steal focus from game
               ImGuiWindowFlags.NoNavFocus |                  // invisible to keyboard nav
               ImGuiWindowFlags.NoNavInputs, true)
    {
        this.guardService = guardService;
        IsOpen = false;
        // Closing is driven only by Update and the config flag, never by the close hotkey.
        RespectCloseHotkey = false;
    }

    public void Dispose() { }

    public override void PreDraw()
    {
        // Make window fullscreen covering the game viewport.
        var ds = ImGui.GetIO().DisplaySize;
        // Stretched over the whole display each frame, so world points projected anywhere on
        // screen fall inside the window.
        ImGui.SetNextWindowPos(Vector2.Zero);
        ImGui.SetNextWindowSize(ds);
        ImGui.SetNextWindowBgAlpha(0f);
    }

    public override void Draw()
    {
        // While the guard is active, Update keeps the window open. This flag only decides whether
        // anything is drawn.
        if (!NoBodyPull.Config.ShowDebugRings)
            return;
            
        var target = Service.Targets.Target;
        if (target == null) return;
        
        var drawList = ImGui.GetWindowDrawList();
        
        // Draw only threats associated with the currently targeted boss
        foreach (var (threatPos, hitboxRadius, yalms) in guardService.CurrentThreats)
        {
            // threatPos holds world X and Z in its X and Y. Only the threat centred within 0.1 of
            // the target is drawn.
            if (MathF.Abs(target.Position.X - threatPos.X) > 0.1f || MathF.Abs(target.Position.Z - threatPos.Y) > 0.1f)
                continue;

            // The ring edge lies at the recorded aggro yalms plus the hitbox radius, e.g. 15 + 5
            // = 20 world units from the centre.
            var trueRingRadius = yalms + hitboxRadius;
            // The target's height is used because threats carry no height.
            DrawWorldCircle(drawList, new Vector3(threatPos.X, target.Position.Y, threatPos.Y), trueRingRadius);
        }
    }

    private static void DrawWorldCircle(ImDrawListPtr drawList, Vector3 worldCenter, float worldRadius)
    {
        Vector2[] screenPts = new Vector2[Segments];

        for (int i = 0; i < Segments; i++)
        {
            var angle = i * (2.0 * Math.PI / Segments);
            var worldPt = new Vector3(
                worldCenter.X + worldRadius * (float)Math.Cos(angle),
                worldCenter.Y,
                worldCenter.Z + worldRadius * (float)Math.Sin(angle)
            );
            // A point behind the camera or off screen has no usable screen position.
            if (!Service.GameGui.WorldToScreen(worldPt, out var sp))
                return;
            screenPts[i] = sp;
        }

        var edgeColor = ImGui.ColorConvertFloat4ToU32(new Vector4(1f, 0.1f, 0.1f, 0.9f));
        var fillColor = ImGui.ColorConvertFloat4ToU32(new Vector4(1f, 0.1f, 0.1f, 0.3f));

        // Filled Skirt fan
        for (int i = 1; i < Segments - 1; i++)
        {
            // A fan from point 0 fills the projected circle correctly as long as the projection
            // stays convex.
            drawList.AddTriangleFilled(screenPts[0], screenPts[i], screenPts[i + 1], fillColor);
        }

        // Boundary Lines
        for (int i = 0; i < Segments; i++)
        {
            // The modulo closes the loop by joining the last point back to point 0.
            drawList.AddLine(screenPts[i], screenPts[(i + 1) % Segments], edgeColor, 2f);
        }
    }
}
