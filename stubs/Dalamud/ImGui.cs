// Stands in for the Dalamud host (see README): ImGui drawn as text. Each widget prints a line,
// table cells are joined by " | ", and a click or typed value queued by label is taken by the
// widget of that label on the next draw.
using System;
using System.Collections.Generic;
using System.Numerics;

namespace Dalamud.Bindings.ImGui;

[Flags]
public enum ImGuiWindowFlags
{
    None                  = 0,
    NoTitleBar            = 1 << 0,
    NoResize              = 1 << 1,
    NoMove                = 1 << 2,
    NoScrollbar           = 1 << 3,
    NoCollapse            = 1 << 4,
    NoBackground          = 1 << 5,
    NoSavedSettings       = 1 << 6,
    NoMouseInputs         = 1 << 7,
    NoBringToFrontOnFocus = 1 << 8,
    NoNavInputs           = 1 << 9,
    NoNavFocus            = 1 << 10,
}

public enum ImGuiCond
{
    FirstUseEver,
}

public enum ImGuiCol
{
    Text,
}

[Flags]
public enum ImGuiTableFlags
{
    RowBg          = 1 << 0,
    Borders        = 1 << 1,
    SizingFixedFit = 1 << 2,
}

[Flags]
public enum ImGuiTableColumnFlags
{
    WidthStretch = 1 << 0,
    WidthFixed   = 1 << 1,
}

public struct ImGuiIOPtr
{
    /// <summary>
    /// Fixed at 1920 by 1080 here, while Dalamud's ImGui reports the real display size.
    /// </summary>
    public Vector2 DisplaySize => new(1920, 1080);
}

public struct ImDrawListPtr
{
    /// <summary>
    /// Prints the end points instead of drawing, and ignores the colour and thickness.
    /// </summary>
    public void AddLine(Vector2 p1, Vector2 p2, uint col, float thickness = 1f) =>
        Console.WriteLine($"line {ImGui.Point(p1)} {ImGui.Point(p2)}");

    public void AddTriangleFilled(Vector2 p1, Vector2 p2, Vector2 p3, uint col) =>
        Console.WriteLine($"triangle {ImGui.Point(p1)} {ImGui.Point(p2)} {ImGui.Point(p3)}");
}

public static class ImGui
{
    // A queued click has no value; a typed value has one.
    private static readonly Dictionary<string, int?> queued = [];
    private static readonly List<string> columns = [];
    private static List<string>? row;

    public static void QueueClick(string label)            => queued[label] = null;
    public static void QueueInput(string label, int value) => queued[label] = value;
    public static void ClearQueued()                       => queued.Clear();

    internal static string Point(Vector2 p) => FormattableString.Invariant($"({p.X:F2}, {p.Y:F2})");

    private static void Line(string text)
    {
        if (row is { Count: > 0 })
            row[^1] += text;
        else
            Console.WriteLine(text);
    }

    public static void Text(string text)                       => Line(text);
    public static void TextColored(Vector4 col, string text)   => Line(text);
    public static void TextDisabled(string text)               => Line(text);
    public static void TextWrapped(string text)                => Line(text);

    public static bool Checkbox(string label, ref bool v)
    {
        var clicked = queued.Remove(label);
        if (clicked)
            v = !v;
        Line($"[{(v ? "x" : " ")}] {label}");
        return clicked;
    }

    public static bool Button(string label)
    {
        Line($"[{label}]");
        return queued.Remove(label);
    }

    public static bool SmallButton(string label) => Button(label);

    public static bool InputInt(string label, ref int v)
    {
        var typed = queued.Remove(label, out var value) && value.HasValue;
        if (typed)
            v = value!.Value;
        Line($"{label}: {v}");
        return typed;
    }

    /// <summary>
    /// Always true here and ignores columnCount, while ImGui's BeginTable returns false when the
    /// table is not visible.
    /// </summary>
    public static bool BeginTable(string id, int columnCount, ImGuiTableFlags flags)
    {
        columns.Clear();
        return true;
    }

    public static void TableSetupColumn(string label, ImGuiTableColumnFlags flags = 0, float width = 0f) => columns.Add(label);
    public static void TableHeadersRow() => Console.WriteLine(string.Join(" | ", columns));

    public static void TableNextRow()
    {
        EndRow();
        row = [];
    }

    public static bool TableNextColumn()
    {
        row?.Add(string.Empty);
        return true;
    }

    public static void EndTable()
    {
        EndRow();
        row = null;
    }

    private static void EndRow()
    {
        if (row is { Count: > 0 })
            Console.WriteLine(string.Join(" | ", row));
    }

    /// <summary>
    /// No clamping here, unlike ImGui, which saturates each channel to 0–255 before packing.
    /// </summary>
    public static uint ColorConvertFloat4ToU32(Vector4 col) =>
        (uint)(col.X * 255f + 0.5f) | (uint)(col.Y * 255f + 0.5f) << 8 | (uint)(col.Z * 255f + 0.5f) << 16 | (uint)(col.W * 255f + 0.5f) << 24;

    public static ImGuiIOPtr    GetIO()             => new();
    public static ImDrawListPtr GetWindowDrawList() => new();

    // Layout, style and spacing have no text of their own.
    public static void Separator() { }
    public static void Spacing() { }
    public static void SameLine() { }
    public static void PushStyleColor(ImGuiCol idx, Vector4 col) { }
    public static void PopStyleColor() { }
    public static void SetNextItemWidth(float width) { }
    public static void SetNextWindowPos(Vector2 pos) { }
    public static void SetNextWindowSize(Vector2 size) { }
    public static void SetNextWindowBgAlpha(float alpha) { }
}
