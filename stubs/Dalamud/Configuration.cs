// Stands in for the Dalamud host (see README): the settings type a plug-in saves.
namespace Dalamud.Configuration;

public interface IPluginConfiguration
{
    int Version { get; set; }
}
