/*
 * Expands a tilemap of gravity tiles into one GravityTile object per painted cell at load. Awake
 * scans the tilemap bounds and instantiates the prefab at each cell centre under this object. Each
 * tile gets a direction from its index in GravityTiles, so that list is read in groups of four
 * ordered down, right, up, left. Every spawned component is collected in GravityTilePrefabs.
 * CheckObjects records the tile nearest to any ObjectScript, keeping the running minimum in
 * closest across calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class GravityTilesScript : SpecialBlocks {
    [Header("CONFIG")]
    [SerializeField] GameObject GravityTilePrefab;
    [SerializeField] PlayerLevelMap LobbyPilo;
    [SerializeField] List<GravityTile> GravityTilePrefabs;
    [SerializeField] List<TileBase> GravityTiles;
    [SerializeField] GravityTile ClosestTile;
    [SerializeField] float closest, tempclosest;
    [SerializeField] ObjectScript[] currentobjects;
    
    // Start is called before the first frame update
    void Start() {
        base.Start();
        
    }

    private void Awake(){
        // Fetched here because the scan below runs in Awake, before Start.
        tilemap = GetComponent<Tilemap>();
        GravityTilePrefabs = new List<GravityTile>();
        // Starting at infinity lets the first distance CheckObjects measures become the minimum.
        closest = Mathf.Infinity;

        for (int x = tilemap.cellBounds.min.x; x < tilemap.cellBounds.max.x; x++) {
            for (int y = tilemap.cellBounds.min.y; y < tilemap.cellBounds.max.y; y++) {
                Vector3Int localPlace = new Vector3Int(x, y, 0);
                TileBase tile = tilemap.GetTile(localPlace);
                if (tile != null) {
                    GameObject temp = Instantiate(GravityTilePrefab, tilemap.GetCellCenterWorld(localPlace), Quaternion.identity, transform);
                    // Reset after parenting so each tile takes its rotation from this tilemap.
                    temp.transform.localRotation = Quaternion.identity;
                    // Example: with eight entries in GravityTiles, index 5 gives direction 1 and
                    // the name GravityBlockRight. A tile found in no slot keeps the direction and
                    // name it was instantiated with.
                    for (int i = 0; i < GravityTiles.Count; i++) {
                        if (tile == GravityTiles[i]) {
                            temp.GetComponent<GravityTile>().AssignDirection(i % 4);
                            switch (i % 4) {
                                case 0:
                                    temp.name = "GravityBlockDown";
                                    break;
                                case 1:
                                    temp.name = "GravityBlockRight";
                                    break;
                                case 2:
                                    temp.name = "GravityBlockUp";
                                    break;
                                case 3:
                                    temp.name = "GravityBlockLeft";
                                    break;
                                default:
                                    Debug.LogError("GravityTileInvalid");
                                    break;
                            }
                        }
                    }
                    // Added whether or not a direction was matched.
                    GravityTilePrefabs.Add(temp.GetComponent<GravityTile>());
                }
            }
        }
        LobbyPilo = FindObjectOfType<PlayerLevelMap>();
    }
    private void Update() {
        
        
    }
    void CheckObjects(GravityTile g) {
        currentobjects = FindObjectsByType<ObjectScript>(FindObjectsSortMode.None);
        foreach (ObjectScript currentobject in currentobjects) {
            // Compares each object's distance to tile g with the running minimum. Since closest is
            // not reset here, a later call changes ClosestTile only if g is nearer than every
            // earlier result.
            tempclosest = Mathf.Abs(Vector3.Distance(currentobject.transform.position, g.transform.position));
            if (tempclosest < closest) {
                closest = tempclosest;
                ClosestTile = g;
            }
        }
    }
}
