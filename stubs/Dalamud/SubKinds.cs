// Stands in for the Dalamud host (see README): a player's character.
using Dalamud.Game.ClientState.Objects.Types;

namespace Dalamud.Game.ClientState.Objects.SubKinds;

public interface IPlayerCharacter : ICharacter
{
}

public class PlayerCharacter : Character, IPlayerCharacter
{
}
