/*
 * Persisted plugin settings: the guard is on by default, and chat warnings and debug rings are
 * off. Save writes them through Dalamud.
 */
using Dalamud.Configuration;

namespace NoBodyPull;

public class Config : IPluginConfiguration
{
    public int Version             { get; set; } = 1;
    public bool IsEnabled          { get; set; } = true;
    public bool ShowChatWarning    { get; set; } = false;
    public bool ShowDebugRings     { get; set; } = false;

    public void Save() => Service.PluginInterface.SavePluginConfig(this);
}
