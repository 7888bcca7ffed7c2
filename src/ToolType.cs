/// <summary>
/// What an editor tool does with the cell under the pointer: Brush paints the tool's tile, Eraser
/// clears the cell.
/// </summary>
public enum ToolType
{
    Brush,
    Eraser
}
