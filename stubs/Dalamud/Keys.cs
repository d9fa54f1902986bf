// Stands in for the Dalamud host (see README): the movement keys, by their virtual-key codes.
namespace Dalamud.Game.ClientState.Keys;

public enum VirtualKey : byte
{
    A = 0x41,
    D = 0x44,
    S = 0x53,
    W = 0x57,
}
