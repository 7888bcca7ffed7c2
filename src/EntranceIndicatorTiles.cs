/*
 * Replaces the tiles of this tilemap with spawned objects. A tile equal to entry i of
 * EntranceIndicatorTBs spawns prefab i of EntranceIndicatorObjects at that cell's centre, and
 * every occupied cell is then emptied. In custom levels the pilo object is also moved onto each
 * match.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections.Generic;

public class EntranceIndicatorTiles : SpecialBlocks
{
    public bool GreenOn = false; // for level 3
    /// <summary>
    /// Parallel to EntranceIndicatorTBs: prefab i is spawned for tile i, so this list needs at
    /// least as many entries.
    /// </summary>
    public List<GameObject> EntranceIndicatorObjects;
    public List<TileBase> EntranceIndicatorTBs; // for comparison
    
    [SerializeField] private GameObject pilo;

    [SerializeField] private bool isCustomLevel;

    void Start()
    {
        // The base Start runs before the scan.
        base.Start();
        // Looping through all tiles in the tilemap
        for (int x = tilemap.cellBounds.min.x; x < tilemap.cellBounds.max.x; x++)
        {
            for (int y = tilemap.cellBounds.min.y; y < tilemap.cellBounds.max.y; y++)
            {
                Vector3Int tilePosition = new Vector3Int(x, y, 0);
                TileBase tile = tilemap.GetTile(tilePosition);

                if(tile != null)
                {
                    for (int i = 0; i < EntranceIndicatorTBs.Count; i++) // for every entrance indicator tiles
                    {
                        if(tile == EntranceIndicatorTBs[i])
                        {
                            // Spawned under this transform with an identity local rotation, so it
                            // takes on the tilemap's orientation.
                            GameObject eio = Instantiate(EntranceIndicatorObjects[i], tilemap.GetCellCenterWorld(tilePosition), Quaternion.identity, transform);
                            eio.transform.localRotation = Quaternion.identity;
                            if(isCustomLevel)
                            {
                                // With several matches, pilo ends at the last match in the
                                // x-then-y scan order.
                                pilo.transform.position = tilemap.GetCellCenterWorld(tilePosition);
                                pilo.transform.rotation = tilemap.transform.rotation;
                            }
                        }
                    }
                    // Every occupied cell is cleared, whether or not it matched.
                    tilemap.SetTile(tilePosition, null);
                }
            }
        }
    }
}
