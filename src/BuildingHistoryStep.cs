/*
 * Records one building action as tile changes that can be reversed and replayed. A step holds one
 * item per changed cell, and each item keeps its tilemap, position and the tiles before and after.
 * Undo or Redo on the step sets each cell back or forward in array order.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class BuildingHistoryStep
{
    BuildingHistoryItem[] historyItems;

    public BuildingHistoryStep(Tilemap[] maps, TileBase[] previousTiles, TileBase[] nextTiles, Vector3Int[] positions)
    {
        // The tile and map arrays are read in parallel with positions, so each must be at least
        // positions.Length long.
        historyItems = new BuildingHistoryItem[positions.Length];

        for(int i = 0; i < positions.Length; i++)
        {
            historyItems[i] = new BuildingHistoryItem(maps[i], previousTiles[i], nextTiles[i], positions[i]);
        }
    }

    /// <summary>
    /// Overload for a change whose cells all lie on one tilemap.
    /// </summary>
    public BuildingHistoryStep(Tilemap map, TileBase[] previousTiles, TileBase[] nextTiles, Vector3Int[] positions)
    {
        historyItems = new BuildingHistoryItem[positions.Length];

        for (int i = 0; i < positions.Length; i++)
        {
            historyItems[i] = new BuildingHistoryItem(map, previousTiles[i], nextTiles[i], positions[i]);
        }

    }

    public void Undo()
    {
        foreach(var item in historyItems)
        {
            item.Undo();
        }
    }

    public void Redo()
    {
        foreach (var item in historyItems)
        {
            item.Redo();
        }
    }
}

public class BuildingHistoryItem
{
    Tilemap map;
    Vector3Int position;
    TileBase previousTile;
    TileBase nextTile;

    public BuildingHistoryItem(Tilemap map, TileBase previousTile, TileBase nextTile, Vector3Int position)
    {
        this.map = map;
        this.position = position;
        this.previousTile = previousTile;
        this.nextTile = nextTile;


    }

    public void Undo()
    {
        // A null previousTile clears the cell in Unity's SetTile.
        map.SetTile(position, previousTile);
    }

    public void Redo()
    {
        map.SetTile(position, nextTile);
    }
}
