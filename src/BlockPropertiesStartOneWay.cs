using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;


/// <summary>
/// Builds one box object for each horizontal run of tiles in a row, each with a trigger and a solid
/// box plus a OneWayBehavior.
/// </summary>
public class BlockPropertiesStartOneWay : MonoBehaviour
{
    public bool generateColliders = true;
    public Tilemap tilemap; // block Tilemap
    public GameObject BoxColliderPrefab; // Box collider prefab
    List<Vector3Int> ExistingTilesPos = new List<Vector3Int>();
    public List<Transform> SpawnedBoxEffectsTransform = new List<Transform>();
    public float rainbowEffectStrength = 0.13f; // Opacity of the rainbow effect layers

    List<GameObject> CombinedSpawnedGameObjects = new List<GameObject>();
    public PhysicMaterial frictionlessMaterial;

    private void Awake()
    {
        // This overwrites any Tilemap assigned in the inspector. The colliders are built only
        // while generateColliders is set.
        tilemap = GetComponent<Tilemap>();

        // Iterate over all cells within the tilemap bounds
        for (int x = tilemap.cellBounds.min.x; x < tilemap.cellBounds.max.x; x++)
        {
            for (int y = tilemap.cellBounds.min.y; y < tilemap.cellBounds.max.y; y++)
            {
                Vector3Int tilePosition = new Vector3Int(x, y, 0);

                // Check if there's a tile at this position
                if (tilemap.GetTile(tilePosition) != null)
                {
                    // Generate colliders primarily for the rock walls
                    ExistingTilesPos.Add(tilePosition);
                }
            }
        }

        List<Vector2Int> tilePositions = new List<Vector2Int>();
        foreach (Vector3Int position in ExistingTilesPos)
        {
            Vector2Int flatPositions = new Vector2Int(position.x, position.y);
            tilePositions.Add(flatPositions);
        }
        if (generateColliders) CreateBlockColliders(tilePositions, 6);
    }


    void Start()
    {
        
    }

    public void InterpolateEffects(bool toGnomonic, float period)
    {
        if (toGnomonic) period = 1f - period;

        for (int i = 0; i < SpawnedBoxEffectsTransform.Count; i++)
        {

            SpawnedBoxEffectsTransform[i].localPosition = Vector3.Lerp(Vector3.zero, new Vector3(0, 0, 0.1f * (i + 1)), period);
            SpawnedBoxEffectsTransform[i].localScale = Vector3.Lerp(Vector3.one, Vector3.one * (0.048f - 0.002f * i), period);
            SpawnedBoxEffectsTransform[i].Find("Blocks").GetComponent<Tilemap>().color = Color.Lerp(new Color(1, 1, 1, 0), new Color(1, 1, 1, rainbowEffectStrength - 0.02f * i), period);


        }
    }
    void Update()
    {
        foreach (Vector3Int position in ExistingTilesPos)
        {
        }
    }




    void CreateBlockColliders(List<Vector2Int> tilePositions, int layerToAssign)
    {
        // Sort by y first, then by x
        tilePositions.Sort((a, b) =>
        {
            if (a.y == b.y)
                return a.x.CompareTo(b.x); // Sort by x if y is the same
            else
                return a.y.CompareTo(b.y); // Otherwise, sort by y
        });

        List<List<Vector2Int>> adjBoxPositions  = GroupVectorsByYAndAdjacentX(tilePositions); // Tiles grouped per row into runs adjoining on the x axis

        // For each group of adjoined tiles, determine the points of the farthest and generate collider boxes
        CombinedSpawnedGameObjects.AddRange(GenerateCollBoxes(adjBoxPositions, layerToAssign));


        
    }

    public List<List<Vector2Int>> GroupVectorsByYAndAdjacentX(List<Vector2Int> vectors)
    {
        // Dictionary to group vectors by their y component
        Dictionary<int, List<Vector2Int>> groups = new Dictionary<int, List<Vector2Int>>();

        // Group vectors by their y component
        foreach (var vector in vectors)
        {
            if (!groups.ContainsKey(vector.y))
            {
                // Dictionary order is not guaranteed to follow y, but the runs are built
                // independently of each other, so the output order does not matter.
                groups[vector.y] = new List<Vector2Int>();
            }
            groups[vector.y].Add(vector);
        }

        // Resulting list of lists
        List<List<Vector2Int>> result = new List<List<Vector2Int>>();

        // For each group, sort by x and group adjacent x values into separate lists
        foreach (var group in groups.Values)
        {
            group.Sort((a, b) => a.x.CompareTo(b.x));

            // Every group has at least one entry, because a key is only made when a vector is
            // added to it.
            List<Vector2Int> currentAdjacentGroup = new List<Vector2Int> { group[0] };

            for (int i = 1; i < group.Count; i++)
            {
                if (group[i].x == group[i - 1].x + 1)
                {
                    currentAdjacentGroup.Add(group[i]);
                }
                else
                {
                    result.Add(new List<Vector2Int>(currentAdjacentGroup));
                    // A copy was added to the result just before, so clearing this list does not
                    // empty the stored run.
                    currentAdjacentGroup.Clear();
                    currentAdjacentGroup.Add(group[i]);
                }
            }

            // Add the last group
            if (currentAdjacentGroup.Count > 0)
            {
                result.Add(currentAdjacentGroup);
            }
        }

        return result;
    }



    List<GameObject> GenerateCollBoxes(List<List<Vector2Int>> adjBoxPositions, int layerToAssign)
    {
        List<GameObject> temp_CombinedSpawnedGameObjects = new List<GameObject>();

        // For each group of adjoined tiles, determine the points of the farthest and generate collider boxes
        foreach (List<Vector2Int> adjBoxPosition in adjBoxPositions)
        {
            GameObject boxCollider = new GameObject("BoxColliderEdgeObject") { layer = layerToAssign };
            boxCollider.transform.position = Vector3.zero;

            // Add 2 colliders for the collision and trigger detection
            boxCollider.AddComponent<BoxCollider>();
            boxCollider.AddComponent<BoxCollider>();
            // The first box is 1 unit per cell and the second 0.97, so the trigger covers the
            // whole run and the solid box sits slightly inside it.
            BoxCollider blockCollisionBox = boxCollider.GetComponents<BoxCollider>()[0];
            blockCollisionBox.size = new Vector3(adjBoxPosition[adjBoxPosition.Count - 1].x - adjBoxPosition[0].x + 1f, adjBoxPosition[adjBoxPosition.Count - 1].y - adjBoxPosition[0].y + 1f, 0.5f); // Slightly larger on each axis to act as trigger detection instead of collision
            blockCollisionBox.isTrigger = true;


            BoxCollider blockEdgeBox = boxCollider.GetComponents<BoxCollider>()[1];
            blockEdgeBox.material = frictionlessMaterial;
            blockEdgeBox.size = new Vector3(adjBoxPosition[adjBoxPosition.Count - 1].x - adjBoxPosition[0].x + 0.97f, adjBoxPosition[adjBoxPosition.Count - 1].y - adjBoxPosition[0].y + 0.97f, 0.5f);

            // Set proper values for the scale and position
            boxCollider.transform.parent = transform;
            boxCollider.transform.localScale = new Vector3(1f, 1f, 2f);
            // The x centre is the midpoint of the run plus half a cell; a run from 0 to 3 centres
            // at 2.0.
            boxCollider.transform.localPosition = new Vector3((adjBoxPosition[0].x + adjBoxPosition[adjBoxPosition.Count - 1].x) / 2f, (adjBoxPosition[0].y + adjBoxPosition[adjBoxPosition.Count - 1].y) / 2f, 0) + new Vector3(0.5f, 0.5f, 0f); ;
            boxCollider.transform.localRotation = Quaternion.identity;
            temp_CombinedSpawnedGameObjects.Add(boxCollider);

            // Add an additional OneWay Class component and assign the relevantly blocked direction
            OneWayBehavior obWay = boxCollider.AddComponent<OneWayBehavior>();
            obWay.findPlayerStartMap = true;
            // Rows -9, -4 and 1 keep the default blocked directions; every other row blocks up and
            // right. The check uses the row's first cell, and the whole run shares that y.
            if (adjBoxPosition[0].y != -9 && adjBoxPosition[0].y != -4 && adjBoxPosition[0].y != 1)obWay.blockedDirections = new List<Vector3>() { Vector3.up, Vector3.right }; // These group of cells only have collision with specific player prefab types
        }


        return temp_CombinedSpawnedGameObjects;
    }
}
