// Stands in for the Dalamud host (see README): the game objects that the plug-in reads, and plain
// objects of them for whoever plays the host to place.
using System.Numerics;
using Dalamud.Game.ClientState.Objects.Enums;

namespace Dalamud.Game.ClientState.Objects.Types;

public sealed record SeString(string TextValue);

public interface IGameObject
{
    SeString   Name         { get; }
    Vector3    Position     { get; }
    float      HitboxRadius { get; }
    ObjectKind ObjectKind   { get; }
    uint       OwnerId      { get; }
    bool       IsDead       { get; }
    bool       IsTargetable { get; }

    bool IsValid();
}

public interface ICharacter : IGameObject
{
    uint        NameId      { get; }
    StatusFlags StatusFlags { get; }
}

public interface IBattleNpc : ICharacter
{
}

public class Character : ICharacter
{
    public SeString    Name         { get; set; } = new(string.Empty);
    public Vector3     Position     { get; set; }
    public float       HitboxRadius { get; set; }
    public ObjectKind  ObjectKind   { get; set; }
    // The game's id for "no owner".
    public uint        OwnerId      { get; set; } = 0xE0000000;
    public bool        IsDead       { get; set; }
    public bool        IsTargetable { get; set; } = true;
    public uint        NameId       { get; set; }
    public StatusFlags StatusFlags  { get; set; }

    public bool IsValid() => true;
}

public class BattleNpc : Character, IBattleNpc
{
    public BattleNpc() => ObjectKind = ObjectKind.BattleNpc;
}
