/// <summary>
/// What a placed tile becomes when the level is saved and played, one for each of GridData's
/// non-editor tilemaps; unknown tiles save as Blocks.
/// </summary>
public enum SavedTileType
{
    Blocks,
    Background,
    Decor,
    EntranceIndicator,
    GravityBlocksMagenta,
    GravityBlocksTurquoise,
    GravityTiles,
    Grills,
    Portals,
    Switch,
    SwitchBlocksGreen,
    SwitchBlocksRed
}
