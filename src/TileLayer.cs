/// <summary>
/// The editor layer a tile is painted on, one for each of GridData's editor tilemaps:
/// Default on editorMap, Background on editorBackgroundMap, Decor on editorDecorMap.
/// </summary>
public enum TileLayer
{
    Default,
    Background,
    Decor
}
