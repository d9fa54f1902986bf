// Stands in for the Dalamud host (see README): the object table, the local player first, then the
// objects placed in it.
using System.Collections;
using System.Collections.Generic;
using Dalamud.Game.ClientState.Objects.SubKinds;
using Dalamud.Game.ClientState.Objects.Types;
using Dalamud.Plugin.Services;

namespace Dalamud.Game.ClientState.Objects;

public class ObjectTable : IObjectTable
{
    private readonly List<IGameObject> objects = [];

    public IPlayerCharacter? LocalPlayer { get; set; }

    public void Add(IGameObject gameObject) => objects.Add(gameObject);

    public IEnumerator<IGameObject> GetEnumerator()
    {
        if (LocalPlayer != null)
            yield return LocalPlayer;
        foreach (var gameObject in objects)
            yield return gameObject;
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
