using System.Numerics;
using Dalamud.Interface.Windowing;
using Dalamud.Bindings.ImGui;
using NoBodyPull.Services;

namespace NoBodyPull.Windows;

public class NoBodyPullWindow : Window, IDisposable
{
    private readonly MovementGuardService guardService;

    public NoBodyPullWindow(MovementGuardService guardService)
        : base("Boss Hitbox Dampener", ImGuiWindowFlags.AlwaysAutoResize)
    {
        this.guardService = guardService;
        // Together with AlwaysAutoResize, the window is sized to its content every frame, so saved
        // sizes don't apply.
        SizeCondition = ImGuiCond.Always;
    }

    public void Dispose() { }

    public override void Draw()
    {
        bool enabled = NoBodyPull.Config.IsEnabled;
        // Each checkbox saves immediately, so settings persist without an explicit save step. /nbp
        // toggle flips the same IsEnabled setting.
        if (ImGui.Checkbox("Hitbox Dampener Enabled", ref enabled))
        {
            NoBodyPull.Config.IsEnabled = enabled;
            NoBodyPull.Config.Save();
        }

        ImGui.Separator();
        ImGui.TextColored(new Vector4(0.5f, 0.9f, 1f, 1f), "[Tether Dampener]");
        ImGui.TextWrapped(
            "Prevents the server tether from dragging the player back during boss combat if they overshot the boss hitbox");
        ImGui.Spacing();

        ImGui.Separator();
        bool showChat = NoBodyPull.Config.ShowChatWarning;
        if (ImGui.Checkbox("Show chat message on boss interference", ref showChat))
        {
            NoBodyPull.Config.ShowChatWarning = showChat;
            NoBodyPull.Config.Save();
        }

        ImGui.Separator();
        bool dbg = NoBodyPull.Config.ShowDebugRings;
        if (ImGui.Checkbox("Debug Overlay (show threat rings)", ref dbg))
        {
            NoBodyPull.Config.ShowDebugRings = dbg;
            NoBodyPull.Config.Save();
        }
    }
}
