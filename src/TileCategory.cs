/// <summary>
/// A tile's category in TileCategoryHandler's pairs; the categories are the editor layers, as
/// TileCategoryHandler.GetCategory answers with a TileLayer.
/// </summary>
public enum TileCategory
{
    Default,
    Background,
    Decor
}
