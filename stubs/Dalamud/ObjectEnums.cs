// Stands in for the Dalamud host (see README): the object kind and status flags that the plug-in reads.
using System;

namespace Dalamud.Game.ClientState.Objects.Enums;

public enum ObjectKind : byte
{
    BattleNpc = 2,
}

[Flags]
public enum StatusFlags : byte
{
    InCombat = 2,
}
