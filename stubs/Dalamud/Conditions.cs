// Stands in for the Dalamud host (see README): the game's condition flags that the plug-in reads.
namespace Dalamud.Game.ClientState.Conditions;

public enum ConditionFlag
{
    InCombat      = 26,
    BoundByDuty   = 34,
    BoundByDuty56 = 56,
    BoundByDuty95 = 95,
}
