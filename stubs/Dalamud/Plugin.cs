// Stands in for the Dalamud host (see README): the plug-in contract and the plug-in interface,
// which keeps the settings as a JSON file and knows where the plug-in's assembly lies.
using System;
using System.IO;
using Dalamud.Configuration;
using Dalamud.Interface;
using Newtonsoft.Json;

namespace Dalamud.Plugin;

public interface IDalamudPlugin : IDisposable
{
}

public interface IDalamudPluginInterface
{
    FileInfo   AssemblyLocation { get; }
    IUiBuilder UiBuilder        { get; }

    IPluginConfiguration? GetPluginConfig();
    void SavePluginConfig(IPluginConfiguration? currentConfig);
}

public class DalamudPluginInterface : IDalamudPluginInterface
{
    // The concrete settings type is written into the file, so it comes back as that type.
    private static readonly JsonSerializerSettings JsonSettings = new() { TypeNameHandling = TypeNameHandling.Auto };

    private readonly string configPath;

    public DalamudPluginInterface(string assemblyPath, string configPath)
    {
        AssemblyLocation = new FileInfo(assemblyPath);
        this.configPath  = configPath;
    }

    public FileInfo  AssemblyLocation { get; }
    public UiBuilder UiBuilder        { get; } = new();
    IUiBuilder IDalamudPluginInterface.UiBuilder => UiBuilder;

    /// <summary>Null on a first run, when no settings were saved yet.</summary>
    public IPluginConfiguration? GetPluginConfig() =>
        File.Exists(configPath)
            ? JsonConvert.DeserializeObject<IPluginConfiguration>(File.ReadAllText(configPath), JsonSettings)
            : null;

    public void SavePluginConfig(IPluginConfiguration? currentConfig) =>
        File.WriteAllText(configPath, JsonConvert.SerializeObject(currentConfig, typeof(IPluginConfiguration), JsonSettings));
}
