// Stands in for the Dalamud host (see README): the party and its members.
using System.Collections;
using System.Collections.Generic;
using Dalamud.Game.ClientState.Objects.Types;
using Dalamud.Plugin.Services;

namespace Dalamud.Game.ClientState.Party;

public interface IPartyMember
{
    IGameObject? GameObject { get; }
}

public record PartyMember(IGameObject? GameObject) : IPartyMember;

public class PartyList : List<IPartyMember>, IPartyList
{
}
