/*
 * Asset storing a custom level by index as two lists of saved tiles, each pairing a grid cell with
 * its buildable and tile.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class CustomLevelSO : ScriptableObject
{
    public int levelIndex;
    public List<SavedTile> defaultTiles, backgroundTiles;
}
[System.Serializable]
public class SavedTile
{
    public Vector3Int position;
    public BuildingTileBaseSO tile;
    public TileBase tileBase;
}
