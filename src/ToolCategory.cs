/// <summary>
/// The group an editor tool is listed under; the editor's tools all work on tiles.
/// </summary>
public enum ToolCategory
{
    Tiles
}
