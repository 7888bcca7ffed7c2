/*
 * Spawns one portal object for each occupied cell of this tilemap. Each portal's type is the index
 * of its tile in PortalTileBases. After all portals are created, each one is told it may start
 * pairing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class Portals : SpecialBlocks
{
    [Header("CONFIG")]

    public GameObject PortalPrefab;

    public List<GameObject> AllPortals;

    public List<TileBase> PortalTileBases;

    void Start()
    {
        // Assigns the tilemap that the scan below reads.
        base.Start();
        AllPortals = new List<GameObject>();
        // Only cells on layer z = 0 inside cellBounds are scanned.
        for (int x = tilemap.cellBounds.min.x; x < tilemap.cellBounds.max.x; x++)
        {
            for (int y = tilemap.cellBounds.min.y; y < tilemap.cellBounds.max.y; y++)
            {
                Vector3Int pos = new Vector3Int(x,y,0);
                TileBase tb = tilemap.GetTile(pos);
                if (tb != null)
                {
                    GameObject o =
                        Instantiate(PortalPrefab, tilemap.GetCellCenterWorld(pos), Quaternion.identity,transform);
                    // Resetting the local rotation aligns the portal with its parent rather than
                    // with world axes.
                    o.transform.localRotation = Quaternion.identity;
                    
                    //find type of portal 
                    int type = -1;
                    // The first matching tile sets the type. A tile missing from the list leaves
                    // -1, which PortalObjectScript logs as invalid.
                    for (int i = 0; i < PortalTileBases.Count; i++)
                    {
                        if (tb == PortalTileBases[i])
                        {
                            type = i;
                            break;
                        }
                        
                    }

                    o.name = "portal" + type;
                    o.GetComponent<PortalObjectScript>().portalType = type;
                    AllPortals.Add(o);
                }
            }
        }

        foreach (Transform child in transform)
        {
            if (child.name == "MeshColliderObject")
            {
                Destroy(child.gameObject);
            }
        }

        
        
        
        // The flag is set only after every portal exists, so no portal pairs against a partial
        // set.
        foreach (GameObject g in AllPortals)
        {
            g.GetComponent<PortalObjectScript>().AllPortalsInstantiated = true;
        }

        
    }
}
