using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Linq;


/// <summary>
/// Scans its own Tilemap in Awake, extrudes wall outlines into mesh colliders, and keeps a list of
/// cells just outside the fixed bounds so edge boxes can be removed and rebuilt later.
/// </summary>
public class BlockPropertiesStart : MonoBehaviour
{
    public bool generateColliders = true;
    public Tilemap tilemap; // block Tilemap
    public GameObject BoxColliderPrefab; // Box collider prefab
    List<Vector3Int> ExistingTilesPos = new List<Vector3Int>();
    public List<Transform> SpawnedBoxEffectsTransform = new List<Transform>();
    public float extrusionHeight = 1f; // Height of the mesh extrusion (thickness)
    public float rainbowEffectStrength = 0.13f; // Opacity of the rainbow effect layers

    // Tilemap bounds
    int tileMinX = -10;
    /// <summary>
    /// The bounds are fixed here rather than read from the tilemap, so edge boxes only appear for
    /// tiles lying exactly on x -10 or 9 and y -10 or 9.
    /// </summary>
    int tileMinY = -10;
    int tileMaxX = 9;
    int tileMaxY = 9;

    List<Vector2Int> invisEdgeTilePositions = new List<Vector2Int>();
    List<GameObject> CombinedSpawnedEdgeBlockGameObjects = new List<GameObject>();
    public PhysicMaterial frictionlessMaterial;

    private void Awake()
    {
        // This overwrites any Tilemap assigned in the inspector, so the component must sit on the
        // tilemap object itself.
        tilemap = GetComponent<Tilemap>();

        // Iterate over all cells within the tilemap bounds
        for (int x = tilemap.cellBounds.min.x; x < tilemap.cellBounds.max.x; x++)
        {
            // cellBounds max is exclusive, so the loops cover every cell the tilemap reports.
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

        // Colliders are built in Awake, so ExistingTilesPos has to be filled before this call.
        if(generateColliders) Generate3DColliders();
    }


    void Start()
    {
    }

    public void InterpolateEffects(bool toGnomonic,float period)
    {
        // Reverses the direction, so period 0 gives the fully scaled-down layered look when
        // toGnomonic is true and the plain look otherwise.
        if (toGnomonic) period = 1f - period;

        for (int i = 0; i < SpawnedBoxEffectsTransform.Count; i++)
        {

            // Layer i moves back by 0.1 per index, so with period 1 layer 0 sits at z 0.1 and
            // layer 2 at z 0.3.
            SpawnedBoxEffectsTransform[i].localPosition = Vector3.Lerp(Vector3.zero, new Vector3(0, 0, 0.1f * (i + 1)), period);
            // With period 1 layer 0 scales to 0.048 and layer 3 to 0.042; past 24 layers the
            // factor reaches zero or goes negative.
            SpawnedBoxEffectsTransform[i].localScale = Vector3.Lerp(Vector3.one, Vector3.one * (0.048f - 0.002f * i), period);
            // Each deeper layer is 0.02 less opaque; at the default 0.13, layer 6 gets about 0.01
            // and later layers clamp to 0.
            SpawnedBoxEffectsTransform[i].Find("Blocks").GetComponent<Tilemap>().color = Color.Lerp(new Color(1, 1, 1, 0), new Color(1, 1, 1, rainbowEffectStrength - 0.02f * i), period);


        }
    }

    void CopyTiles(Tilemap sourceTilemap, Tilemap destinationTilemap)
    {
        if (sourceTilemap != null && destinationTilemap != null)
        {
            BoundsInt sourceBounds = sourceTilemap.cellBounds;

            foreach (Vector3Int position in sourceBounds.allPositionsWithin)
            {
                TileBase tile = sourceTilemap.GetTile(position);
                destinationTilemap.SetTile(position, tile);
            }
        }
    }

    void Update()
    {
        foreach (Vector3Int position in ExistingTilesPos)
        {
        }
    }

    void CreateTriggers(Vector3Int tilePos)
    {
        // instantiate trigger
        GameObject TileTrigger = Instantiate(BoxColliderPrefab, tilemap.GetCellCenterWorld(tilePos), Quaternion.identity);
        TileTrigger.transform.SetParent(transform);
        TileTrigger.transform.localScale = new Vector3(1f, 1f, 3f);
        TileTrigger.transform.localRotation = Quaternion.identity;
    }

    void Generate3DColliders()
    {
        List<Vector2Int> tilePositions = new List<Vector2Int>();
        foreach (Vector3Int position in ExistingTilesPos)
        {
            Vector2Int flatPositions = new Vector2Int(position.x, position.y);
            tilePositions.Add(flatPositions);

        }


        foreach (Vector2Int position in tilePositions)
        {
            // Minimum x tiles
            if (position.x == tileMinX)
            {
                // A corner tile matches two of these checks, so it adds two outside cells, one on
                // each side.
                invisEdgeTilePositions.Add(new Vector2Int(position.x - 1, position.y));
            }


            // Maximum x tiles
            if (position.x == tileMaxX)
            {
                invisEdgeTilePositions.Add(new Vector2Int(position.x + 1, position.y));
            }


            // Minimum y tiles
            if (position.y == tileMinY)
            {
                invisEdgeTilePositions.Add(new Vector2Int(position.x, position.y - 1));
            }


            // Maximum y tiles
            if (position.y == tileMaxY)
            {
                invisEdgeTilePositions.Add(new Vector2Int(position.x, position.y + 1));
            }
        }


        // Only the wall meshes are built here; edge boxes wait for
        // RecreateEdgeBlockExtensionColliders, because that method runs only while the list is
        // empty.
        CreateMeshes(tilePositions, 6, false);

    }

    public void DestroyEdgeBlockExtensionColliders()
    {
        foreach (GameObject edgeBlockGameObject in CombinedSpawnedEdgeBlockGameObjects)
        {
            Destroy(edgeBlockGameObject);


        }

        // The list is cleared so the Count check in RecreateEdgeBlockExtensionColliders lets a
        // rebuild go ahead.
        CombinedSpawnedEdgeBlockGameObjects = new List<GameObject>();
    }

    public void RecreateEdgeBlockExtensionColliders()
    {
        // This guard stops a second set of edge boxes from being stacked on the first.
        if (CombinedSpawnedEdgeBlockGameObjects.Count == 0) CreateEdgeBlockExtensionColliders(invisEdgeTilePositions, 11);
    }

    

    void CreateEdgeBlockExtensionColliders(List<Vector2Int> tilePositions, int layerToAssign)
    {
        // Sort by x first, then by y
        tilePositions.Sort((a, b) =>
        {
            if (a.x == b.x)
                return a.y.CompareTo(b.y); // Sort by y if x is the same
            else
                return a.x.CompareTo(b.x); // Otherwise, sort by x
        });

        List<Vector2Int> minxTiles = new List<Vector2Int>();
        List<Vector2Int> maxxTiles = new List<Vector2Int>();
        List<Vector2Int> minyTiles = new List<Vector2Int>();
        List<Vector2Int> maxyTiles = new List<Vector2Int>();


        foreach (Vector2Int position in tilePositions)
        {
            // Minimum x tiles
            if (position.x == tileMinX - 1)
            {
                minxTiles.Add(position);
                continue;
            }


            // Maximum x tiles
            if (position.x == tileMaxX + 1)
            {
                maxxTiles.Add(position);
                continue;
            }


            // Minimum y tiles
            if (position.y == tileMinY - 1)
            {
                minyTiles.Add(position);
                continue;
            }


            // Maximum y tiles
            if (position.y == tileMaxY + 1)
            {
                maxyTiles.Add(position);
                continue;
            }
        }


        List<List<Vector2Int>> minxBoxes = LinkYAxis(minxTiles); // Min x tiles have tile groups adjoining on the y axis
        List<List<Vector2Int>> maxxBoxes = LinkYAxis(maxxTiles); // Max x tiles have tile groups adjoining on the y axis
        List<List<Vector2Int>> minyBoxes = LinkXAxis(minyTiles); // Min y tiles have tile groups adjoining on the x axis
        List<List<Vector2Int>> maxyBoxes = LinkXAxis(maxyTiles); // Max y tiles have tile groups adjoining on the x axis

        CombinedSpawnedEdgeBlockGameObjects = new List<GameObject>();

        CombinedSpawnedEdgeBlockGameObjects.AddRange(GenerateEdgeBoxes(minxBoxes, layerToAssign));
        CombinedSpawnedEdgeBlockGameObjects.AddRange(GenerateEdgeBoxes(maxxBoxes, layerToAssign));
        CombinedSpawnedEdgeBlockGameObjects.AddRange(GenerateEdgeBoxes(minyBoxes, layerToAssign));
        CombinedSpawnedEdgeBlockGameObjects.AddRange(GenerateEdgeBoxes(maxyBoxes, layerToAssign));


        
    }

    List<GameObject> GenerateEdgeBoxes(List<List<Vector2Int>> edgeRuns, int layerToAssign)
    {
        List<GameObject> temp_CombinedSpawnedEdgeBlockGameObjects = new List<GameObject>();

        // For each group of adjoined tiles, determine the points of the farthest and generate collider boxes
        foreach (List<Vector2Int> edgeRun in edgeRuns)
        {
            // Each group of touching cells becomes a single box rather than one box per cell.
            GameObject boxCollider = new GameObject("BoxColliderEdgeObject") { layer = layerToAssign };
            boxCollider.transform.position = Vector3.zero;
            boxCollider.AddComponent<BoxCollider>();
            BoxCollider blockEdgeBox = boxCollider.GetComponent<BoxCollider>();
            blockEdgeBox.material = frictionlessMaterial;
            // The span is last minus first plus 0.97, so cells 2 to 5 give a box 3.97 wide; the
            // 0.03 shortfall leaves a small gap between neighbouring boxes.
            blockEdgeBox.size = new Vector3(edgeRun[edgeRun.Count - 1].x - edgeRun[0].x + 0.97f, edgeRun[edgeRun.Count - 1].y - edgeRun[0].y + 0.97f, 0.5f);
            boxCollider.transform.parent = transform;
            boxCollider.transform.localScale = new Vector3(1f, 1f, 2f);
            // The box is centred on the group's midpoint and shifted by half a cell; cells 2 to 5
            // centre at 3.5 + 0.5 = 4.0.
            boxCollider.transform.localPosition = new Vector3((edgeRun[0].x + edgeRun[edgeRun.Count - 1].x) / 2f, (edgeRun[0].y + edgeRun[edgeRun.Count - 1].y) / 2f, 0) + new Vector3(0.5f, 0.5f, 0.6f); ;
            boxCollider.transform.localRotation = Quaternion.identity;
            temp_CombinedSpawnedEdgeBlockGameObjects.Add(boxCollider);

        }

        return temp_CombinedSpawnedEdgeBlockGameObjects;
    }

    /// <summary>
    /// Check if the tile positions have adjoined positions across the y axis
    /// </summary>
    /// <param name="tilePositions"></param>
    /// <returns></returns>
    List<List<Vector2Int>> LinkYAxis(List<Vector2Int> tilePositions)
    {
        List<List<Vector2Int>> adjTilePositions = new List<List<Vector2Int>> ();

        foreach (Vector2Int pos in tilePositions)
        {
            // If the previous tile position added is less than the current one by only one, append it to the same group
            // Otherwise (or if there is no group yet), make a new group
            if (adjTilePositions.Count != 0 && adjTilePositions[adjTilePositions.Count - 1][adjTilePositions[adjTilePositions.Count - 1].Count - 1].y + 1 == pos.y)
            {
                adjTilePositions[adjTilePositions.Count - 1].Add(pos);
            }
            else
            {
                adjTilePositions.Add(new List<Vector2Int> { pos });
            }
        }

        return adjTilePositions;
    }

    /// <summary>
    /// Check if the tile positions have adjoined positions across the x axis
    /// </summary>
    /// <param name="tilePositions"></param>
    /// <returns></returns>
    List<List<Vector2Int>> LinkXAxis(List<Vector2Int> tilePositions)
    {
        List<List<Vector2Int>> adjTilePositions = new List<List<Vector2Int>>();

        foreach (Vector2Int pos in tilePositions)
        {
            // If the previous tile position added is less than the current one by only one, append it to the same group
            // Otherwise (or if there is no group yet), make a new group
            if (adjTilePositions.Count != 0 && adjTilePositions[adjTilePositions.Count - 1][adjTilePositions[adjTilePositions.Count - 1].Count - 1].x + 1 == pos.x)
            {
                adjTilePositions[adjTilePositions.Count - 1].Add(pos);
            }
            else
            {
                adjTilePositions.Add(new List<Vector2Int> { pos });
            }
        }

        return adjTilePositions;
    }

    void CreateMeshes(List<Vector2Int> tilePositions, int layerToAssign, bool moveInward = false)
    {
        // Each closed outline becomes its own object with its own mesh and collider.
        List<List<Vector2>> countourPositions = Calculate2DContours(tilePositions);

        // Generate a mesh and collider for each enclosed 2D shape
        foreach (List<Vector2> Contour in countourPositions)
        {
            // Generate the 3D mesh
            Mesh extrudedMesh = GenerateMeshFromContour(Contour, moveInward ? 0.4f : extrusionHeight);

            // Create a GameObject for the shape
            GameObject shapeObject = new GameObject("MeshColliderObject") { layer = layerToAssign };
            shapeObject.transform.position = Vector3.zero;
            shapeObject.AddComponent<MeshFilter>().mesh = extrudedMesh;
            shapeObject.AddComponent<MeshCollider>().sharedMesh = extrudedMesh;
            shapeObject.GetComponent<MeshCollider>().material = frictionlessMaterial;
            shapeObject.transform.parent = transform;
            shapeObject.transform.localScale = new Vector3(1f, 1f, 2f);
            // The 0.5 offset turns the tile-centred corner coordinates (pos plus or minus 0.5)
            // into cell-corner coordinates.
            shapeObject.transform.localPosition = new Vector3(0.5f, 0.5f, -1f);
            if(moveInward) shapeObject.transform.localPosition = new Vector3(0.5f, 0.5f, 0.2f);
            shapeObject.transform.localRotation = Quaternion.identity;

        }
        

        
    }

    List<List<Vector2>> Calculate2DContours(List<Vector2Int> tilePositions)
    {
        // Initialize list of points
        List<Point> points = new List<Point>();


        // add all points to the list
        foreach (Vector2Int pos in tilePositions)
        {
            // Calculate the points of the square around the given center
            Vector2 bottomLeft = new Vector2(pos.x - 0.5f, pos.y - 0.5f);
            Vector2 bottomRight = new Vector2(pos.x + 0.5f, pos.y - 0.5f);
            Vector2 topRight = new Vector2(pos.x + 0.5f, pos.y + 0.5f);
            Vector2 topLeft = new Vector2(pos.x - 0.5f, pos.y + 0.5f);


            // Edges go round each tile in the same direction, so an edge shared by two tiles is
            // added once each way and the two cancel in AddPointConnection.
            AddPointConnection(points, bottomLeft, bottomRight);
            AddPointConnection(points, bottomRight, topRight);
            AddPointConnection(points, topRight, topLeft);
            AddPointConnection(points, topLeft, bottomLeft);

        }

        // Remove all points that are within the center points
        points = RemovedCenterPoints(points);
        // This runs after the unlinked points are removed, so every remaining point has a next
        // edge to split.
        points = CornerPointSplit(points);

        // Find the set of points that are enclosed in a contour (2D shape)
        return ContoursFromPoints(points);
    }



    List<Vector2> CalculateCenterPositions(List<Vector2Int> tilePositions)
    {
        List<Vector2> allCenterPositions = new List<Vector2>();
        List<Vector2> completeCenterPositions = new List<Vector2>();

        // Calculate the 4 center positions for each image and them to an unsorted list
        foreach (Vector2Int position in tilePositions)
        {
            // Calculate the points of the square around the given center
            Vector2 bottomLeft = new Vector2(position.x - 0.5f, position.y - 0.5f);
            Vector2 bottomRight = new Vector2(position.x + 0.5f, position.y - 0.5f);
            Vector2 topRight = new Vector2(position.x + 0.5f, position.y + 0.5f);
            Vector2 topLeft = new Vector2(position.x - 0.5f, position.y + 0.5f);

            // Add this group all of them to the list of calculated center positions
            allCenterPositions.Add(bottomLeft);
            allCenterPositions.Add(bottomRight);
            allCenterPositions.Add(topRight);
            allCenterPositions.Add(topLeft);
        }

        // Group the calculated center positions, if a single center position is enclosed by 4 or more calculated center positions then it is interior and not needed for the perimeter
        foreach (KeyValuePair<Vector2, int> group in allCenterPositions.GroupBy(v => v, v => v).ToDictionary(g => g.Key, g => g.Count()))
        {
            if (group.Value >= 4)
            {
                completeCenterPositions.Add(group.Key);
            }

        }


        return completeCenterPositions;
    }


    /// <summary>
    /// Where two shapes touch only at a corner, the point has two outgoing edges; it is split into
    /// copies with one edge each so that every walk follows a single loop.
    /// </summary>
    List<Point> CornerPointSplit(List<Point> points)
    {

        // Copy over the original list
        List<Point> resultPoints = new List<Point>(points);


        foreach (Point point in resultPoints)
        {
            // If the point has 2 next neighbours mark a station of a diagonal polygon, split the connections into two separate Point objects
            // Otherwise, there is only one point, so the contour still remains contiguous
            if (point.NextPoints.Count == 2)
            {
                // Add a new point at the same position and move the second connection to it
                resultPoints.Add(new Point(point.position));
                Point revisedPoint = resultPoints[resultPoints.Count - 1];
                revisedPoint.NextPoints.Add(point.NextPoints[1]);
                point.NextPoints.RemoveAt(1);

                // Only the first point that leads into the split point is redirected to the copy.
                foreach (Point otherPoint in points)
                {
                    if(otherPoint.NextPoints.Contains(point))
                    {
                        otherPoint.NextPoints.Remove(point);
                        otherPoint.NextPoints.Add(revisedPoint);
                        break;
                    }
                }

                // The function starts over after each split because resultPoints changed during
                // the foreach; this is quadratic in the number of points.
                return CornerPointSplit(resultPoints);
            }
        }

        return resultPoints;
        
    }

    List<Point> RemovedCenterPoints(List<Point> points, List<Vector2> centerVector2Positions = null)
    {
        // Copy over the original list
        List<Point> resultPoints = new List<Point>(points);


        

        foreach (Point point in points)
        {
            // If the point is within a given vector2 (previously used to remove center points)
            if (centerVector2Positions != null && centerVector2Positions.Contains(point.position))
            {
                resultPoints.Remove(point);
            }

            // Remove the point if it is enclosed by 4 nodes i.e. it is within the center
            if (point.NextPoints.Count == 0)
            {

                resultPoints.Remove(point); // Remove the current point

            }
        }



        return resultPoints;
    }

    void AddPointConnection(List<Point> points, Vector2 currentVector, Vector2 nextVector)
    {
        // Get the vectors
        Point nextPoint = null;
        foreach (Point point in points)
        {
            if (point.position == nextVector)
            {
                nextPoint = point;

            }
        }

        // If no point currently exists with position nextVector, create it
        if (nextPoint == null)
        {
            points.Add(new Point(nextVector));
            nextPoint = points[points.Count - 1];
        }


        Point currentPoint = null;
        foreach (Point point in points)
        {
            if (point.position == currentVector)
            {
                currentPoint = point;

            }
        }


        // If no point currently exists with position currentVector, create it
        if (currentPoint == null)
        {
            points.Add(new Point(currentVector));
            currentPoint = points[points.Count - 1];

        }


        //this portion of code checks if another block is blocking this block,
        //in order to delete redundant lines that cause step-bugs

        // If NextPoints of the next point (in respect to the topleft corner) contain the current point, exclude it. Otherwise add it.
        if (nextPoint.NextPoints.Contains(currentPoint))
        {
            nextPoint.NextPoints.Remove(currentPoint);
        }
            
        else
        {
            currentPoint.NextPoints.Add(nextPoint);
        }


    }

    List<List<Vector2>> ContoursFromPoints(List<Point> points)
    {
        List<List<Vector2>> result = new List<List<Vector2>>();


        foreach (Point point in points)
        {
            if (point.contoured == false)
            {
                point.contoured = true;
                List<Vector2> contour = new List<Vector2> { point.position };

                // This requires each point to have exactly one outgoing edge, which the removal
                // and split steps above provide.
                RecursiveAddNextPoint(contour, point.NextPoints[0]);

                result.Add(contour);
            }
        }


        return result;
    }

    /// <summary>
    /// Recursion depth grows with the contour's length, so very long outlines make the stack deep.
    /// </summary>
    void RecursiveAddNextPoint(List<Vector2> contour, Point nextPoint)
    {
        if (nextPoint.contoured == false)
        {
            nextPoint.contoured = true;
            contour.Add(nextPoint.position);
            RecursiveAddNextPoint(contour, nextPoint.NextPoints[0]);
        }
    }

    Mesh GenerateMeshFromContour(List<Vector2> points, float height)
    {

        List<Vector3> vertices = new List<Vector3>();
        List<int> triangles = new List<int>();

        int startIndex = 0;
        // Create vertices for both the floor (z = 0) and the ceiling (z = height)
        for (int i = 0; i < points.Count; i++)
        {
            // floor vertex
            Vector3 floorVertex = new Vector3(points[i].x, points[i].y, 0);
            vertices.Add(floorVertex);

        }
        int endIndex = points.Count;

        for (int i = 0; i < points.Count; i++)
        {
            // ceiling vertex
            Vector3 ceilingVertex = new Vector3(points[i].x, points[i].y, height);
            vertices.Add(ceilingVertex);
        }


        // Create triangles to form the walls (sides of the extruded shape)
        for (int i = 0; i < points.Count; i++)
        {
            // The modulo closes the loop, so the last point's wall joins back to the first.
            int nextIndex = (i + 1) % points.Count;

            // Create two triangles for each side of the extruded shape
            triangles.Add(startIndex + i);
            triangles.Add(startIndex + nextIndex);
            triangles.Add(endIndex + i);

            triangles.Add(endIndex + i);
            triangles.Add(startIndex + nextIndex);
            triangles.Add(endIndex + nextIndex);
        }



        Mesh mesh = new Mesh
        {
            vertices = vertices.ToArray(),
            triangles = triangles.ToArray(),
        };

        // Only the side walls get triangles and the caps stay open, so the collider is a hollow
        // ring of walls.
        mesh.RecalculateNormals();
        return mesh;
    }

    class Point
    {
        public bool contoured;
        public Vector2 position { get; private set; }
        public List<Point> NextPoints { get; set; }


        public Point(Vector2 position)
        {
            this.position = position;
            NextPoints = new List<Point>();
            contoured = false;
        }
    }
}
