// Stands in for the Dalamud host (see README): windows, and the window system that draws the open
// ones, each under its title, through the ImGui stand-in.
using System;
using System.Collections.Generic;
using System.Numerics;
using Dalamud.Bindings.ImGui;

namespace Dalamud.Interface.Windowing;

public struct WindowSizeConstraints
{
    public Vector2 MinimumSize { get; set; }
    public Vector2 MaximumSize { get; set; }
}

public abstract class Window
{
    protected Window(string name, ImGuiWindowFlags flags = ImGuiWindowFlags.None, bool forceMainWindow = false)
    {
        // The flags and forceMainWindow are dropped here, while Dalamud's Window keeps both and
        // applies the flags.
        WindowName = name;
    }

    public string                 WindowName         { get; }
    public bool                   IsOpen             { get; set; }
    public WindowSizeConstraints? SizeConstraints    { get; set; }
    public Vector2?               Size               { get; set; }
    public ImGuiCond              SizeCondition      { get; set; }
    public bool                   RespectCloseHotkey { get; set; } = true;

    public virtual void PreDraw()
    {
    }

    public abstract void Draw();
}

public class WindowSystem
{
    private readonly List<Window> windows = [];

    public WindowSystem(string? imNamespace = null)
    {
    }

    public void AddWindow(Window window) => windows.Add(window);

    public void RemoveAllWindows() => windows.Clear();

    public void Draw()
    {
        foreach (var window in windows)
        {
            if (!window.IsOpen)
                continue;
            window.PreDraw();
            Console.WriteLine($"== {window.WindowName} ==");
            window.Draw();
        }
    }
}
