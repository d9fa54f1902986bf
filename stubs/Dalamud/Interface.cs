// Stands in for the Dalamud host (see README): the UI hooks, raised by whoever plays the host.
using System;
using Dalamud.Bindings.ImGui;

namespace Dalamud.Interface;

public interface IUiBuilder
{
    event Action? Draw;
    event Action? OpenConfigUi;
    event Action? OpenMainUi;
}

public class UiBuilder : IUiBuilder
{
    public event Action? Draw;
    public event Action? OpenConfigUi;
    public event Action? OpenMainUi;

    /// <summary>One UI frame; clicks and values queued for it and not taken by a widget lapse.</summary>
    public void RaiseDraw()
    {
        Draw?.Invoke();
        ImGui.ClearQueued();
    }

    public void RaiseOpenConfigUi() => OpenConfigUi?.Invoke();
    public void RaiseOpenMainUi()   => OpenMainUi?.Invoke();
}
