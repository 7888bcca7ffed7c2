/*
 * Turns the occupied cells of a tilemap into physics colliders and stacked visual copies.
 * AwakeFunction runs from Awake, or for custom levels through the ordered registration. It records
 * the occupied cells, builds extruded MeshColliders from their outline, and adds box colliders
 * just outside the -10..9 grid wherever a tile touches its border. Start then stacks faded, scaled
 * copies of the tilemap along local z and tints the renderer per plane, and InterpolateEffects
 * blends those copies between a collapsed layout and the spread layout. The outside edge boxes can
 * be destroyed and rebuilt from the stored outside cells.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class BlockProperties : MonoBehaviour, ISequencedFunction
{
    /// <summary>
    /// Sort key handed to the ordered registration; it matters only when RegisterFunction is
    /// called.
    /// </summary>
    [SerializeField] private int functionOrder = 10;
    /// <summary>
    /// When true, Awake does nothing and AwakeFunction runs only through RegisterFunction or
    /// ExecuteFunction.
    /// </summary>
    [SerializeField] private bool isCustomLevel;
    [SerializeField] private GameObject BoundaryHintCreatorObject;
    public bool generateColliders = true;
    public Tilemap tilemap;
    private List<Vector3Int> ExistingTilesPos = new List<Vector3Int>();
    public GameObject BoxColliderPrefab, BoxEffects;
    private PhysicMaterial frictionlessMaterial;
    public List<Transform> SpawnedBoxEffectsTransform = new List<Transform>();
    public float extrusionHeight = 1f;
    public float rainbowEffectStrength = 0.13f;

    /// <summary>
    /// Inclusive cell range of the plane grid on each axis, 20 cells from -10 to 9; tiles on these
    /// rows or columns get box colliders one cell outside.
    /// </summary>
    int tileMinX = -10;
    int tileMinY = -10;
    int tileMaxX = 9;
    int tileMaxY = 9;


    // to add a new border when collision is enabled
    List<Vector2Int> invisEdgeTilePositions = new List<Vector2Int>();

    /// <summary>
    /// Edge box colliders currently alive; emptying it in DestroyEdgeBlockExtensionColliders is
    /// what lets RecreateEdgeBlockExtensionColliders rebuild them.
    /// </summary>
    List<GameObject> CombinedSpawnedGameObjects = new List<GameObject>();
    PlaneManager planeManager;
    int planeIndex;
    /// <summary>
    /// Six tints, one for each plane index 0 to 5, read in Start.
    /// </summary>
    private List<Color> PlaneColors = new List<Color>
    {
        new Color(0.65f,1f,1f),
        new Color(1f,0.75f,0.75f),
        new Color(0.75f,0.75f,1f),
        new Color(0.75f,1f,0.75f),
        new Color(1f,0.65f,1f),
        new Color(1f,1f,0.65f)
    };
    [SerializeField] private bool orange, limitToGreenPurple;

    void Awake()
    {
        if(!isCustomLevel)
            AwakeFunction();
    }

    void Start()
    {

        // The copy count is strength divided by 0.02, truncated: the default 0.13 gives 6 copies,
        // and any strength under 0.02 gives none.
        for(int i = 0; i < (int)(rainbowEffectStrength / 0.02f); i++)
        {
            GameObject spawnedEffects = Instantiate(BoxEffects, transform.parent.parent);
            if(orange)
            {
                // Child 1 of the effect prefab carries BlockEffectsProperties; setting the flags
                // here comes before that component's Start, which reads orange.
                spawnedEffects.transform.GetChild(1).GetComponent<BlockEffectsProperties>().orange = true;
            }
            if(limitToGreenPurple)
            {
                spawnedEffects.transform.GetChild(1).GetComponent<BlockEffectsProperties>().limitToGreenPurple = true;
            }
            SpawnedBoxEffectsTransform.Add(spawnedEffects.transform);
        }

        // Copy i sits 0.1*(i+1) along local z and shrinks from scale 0.048 by 0.002 per step; with
        // the default strength, alpha fades from 0.13 at i=0 to 0.03 at i=5.
        for(int i = 0; i < (int)(rainbowEffectStrength / 0.02f); i++)
        {
            SpawnedBoxEffectsTransform[i].localPosition = new Vector3(0f,0f,0.1f*(i+1));
            SpawnedBoxEffectsTransform[i].localScale = Vector3.one * (0.048f - 0.002f * i);
            Tilemap effectTilemap = SpawnedBoxEffectsTransform[i].Find("Blocks").GetComponent<Tilemap>();
        
            // Copy tiles from the source tilemap to the destination tilemap
            CopyTiles(tilemap, effectTilemap);

            // Tilemap.color multiplies every tile, so this alpha fades the whole copy at once.
            effectTilemap.color = new Color(1f,1f,1f,rainbowEffectStrength - 0.02f * i);
        }

        int planeIndex = transform.parent.parent.GetComponent<PlaneProperties>().index; // from 0  to 5
        // Tilemaps that also carry SpecialBlocks keep their material colour.
        if(GetComponent<SpecialBlocks>() == null)
            GetComponent<TilemapRenderer>().material.SetColor("_BaseColor", PlaneColors[planeIndex]);
    }

    /// <summary>
    /// Hands AwakeFunction to the caller's ordered list, so that it runs at position functionOrder
    /// among the other sequenced functions instead of from Awake.
    /// </summary>
    public void RegisterFunction(System.Action<OrderedFunction> register)
    {
        register(new OrderedFunction(AwakeFunction, functionOrder));
    }

    /// <summary>
    /// Each call appends to ExistingTilesPos and creates a fresh set of collider objects, so the
    /// recorded cells and colliders reflect however many times it has run.
    /// </summary>
    private void AwakeFunction()
    {
        
        tilemap = GetComponent<Tilemap>();

        // PlaneManager is looked up three levels up; without it, frictionlessMaterial stays null
        // and the colliders get no physics material.
        planeManager = transform.parent.parent.parent?.GetComponent<PlaneManager>();
        
        // Iterate through all tiles in the tilemap
        for (int x = tilemap.cellBounds.min.x; x < tilemap.cellBounds.max.x; x++)
        {
            for (int y = tilemap.cellBounds.min.y; y < tilemap.cellBounds.max.y; y++)
            {
                Vector3Int tilePosition = new Vector3Int(x, y, 0);
                
                // Check if there's a tile at this position
                if (tilemap.GetTile(tilePosition) != null)
                {
                    ExistingTilesPos.Add(tilePosition);
                }
            }
        }
        if(planeManager != null)
            frictionlessMaterial = planeManager.frictionlessMaterial;

        // Only the tilemap named Blocks spawns the boundary hint object, placed under its own
        // parent.
        if(gameObject.name == "Blocks")
            Instantiate(BoundaryHintCreatorObject, transform.parent);

        if(generateColliders)
            Generate3DColliders();
    }

    /// <summary>
    /// Coroutine form of AwakeFunction; all the work happens synchronously before the single yield.
    /// </summary>
    public IEnumerator ExecuteFunction()
    {
        AwakeFunction();
        yield return null;
    }

    /// <summary>
    /// Period 0 collapses every copy onto this tilemap at scale 1 and alpha 0, and period 1
    /// restores the layout from Start. Example for i=2 at period 0.5: z 0.15, scale 0.522, alpha
    /// 0.045.
    /// </summary>
    public void InterpolateEffects(bool toGnomonic, float period)
    {
        if (toGnomonic) //means we're entering the gnomonic plane, so we are overriding the interpolation with values reversed
        {
            period = 1 - period;
        }

        for(int i = 0; i < SpawnedBoxEffectsTransform.Count; i++)
        {
            SpawnedBoxEffectsTransform[i].localPosition = Vector3.Lerp(Vector3.zero, new Vector3(0, 0, 0.1f * (i + 1)), period);

            SpawnedBoxEffectsTransform[i].localScale = Vector3.Lerp(Vector3.one, Vector3.one * (0.048f - 0.002f * i), period);

            Tilemap effectTilemap = SpawnedBoxEffectsTransform[i].Find("Blocks").GetComponent<Tilemap>();
            effectTilemap.color = Color.Lerp(new Color(1, 1, 1, 0), new Color(1, 1, 1, rainbowEffectStrength - 0.02f * i), period);
        }
    }

    /// <summary>
    /// Every cell in the source bounds is written, including empty ones, so an empty source cell
    /// also clears the same cell in the destination.
    /// </summary>
    private void CopyTiles(Tilemap sourceTilemap, Tilemap destinationTilemap)
    {
        if (sourceTilemap != null && destinationTilemap != null)
        {
            var bounds = sourceTilemap.cellBounds;

            foreach (var position in bounds.allPositionsWithin)
            {
                TileBase tile = sourceTilemap.GetTile(position);
                destinationTilemap.SetTile(position, tile); // Copy the tile
            }
        }
    }

    /// <summary>
    /// Returns the live list rather than a copy, so a caller that changes it changes what this
    /// component tracks.
    /// </summary>
    public List<Vector3Int> GetExistingTilesPos()
    {
        return ExistingTilesPos;
    }

    private void Generate3DColliders()
    {

        // Drops z, since the outline and edge work is done in 2D.
        List<Vector2Int> truncatedGridPositions = new List<Vector2Int>();

        foreach(var tilePos in ExistingTilesPos)
        {
            Vector2Int truncatedGridPos = new Vector2Int(tilePos.x, tilePos.y);
            truncatedGridPositions.Add(truncatedGridPos);
        }

        // A tile on the grid border adds the cell just beyond it, e.g. (-10,4) adds (-11,4); a
        // corner tile such as (9,9) adds both (10,9) and (9,10).
        foreach(var truncatedPos in truncatedGridPositions)
        {
            if(truncatedPos.x == tileMinX)
                invisEdgeTilePositions.Add(new Vector2Int(truncatedPos.x - 1, truncatedPos.y));
            if(truncatedPos.x == tileMaxX)
                invisEdgeTilePositions.Add(new Vector2Int(truncatedPos.x + 1, truncatedPos.y));
            if(truncatedPos.y == tileMinY)
                invisEdgeTilePositions.Add(new Vector2Int(truncatedPos.x, truncatedPos.y - 1));
            if(truncatedPos.y == tileMaxY)
                invisEdgeTilePositions.Add(new Vector2Int(truncatedPos.x, truncatedPos.y + 1));
        }
        // Outline meshes use this object's layer, while the outside edge boxes always go on layer
        // 11.
        CreateMeshes(truncatedGridPositions, gameObject.layer);
        CreateEdgeBlockExtensionColliders(invisEdgeTilePositions, 11);
    }

    // use when deactivating the plane
    public void DestroyEdgeBlockExtensionColliders()
    {
        foreach(var BoxEdgeGameObject in CombinedSpawnedGameObjects)
        {
            Destroy(BoxEdgeGameObject);
        }
        CombinedSpawnedGameObjects = new List<GameObject>();
    }

    // activate when player is here or on adjacent face
    public void RecreateEdgeBlockExtensionColliders()
    {
        // Rebuilds only when the list is empty, as it is after a destroy, so repeated calls do not
        // stack duplicate boxes.
        if(CombinedSpawnedGameObjects.Count == 0)
            CreateEdgeBlockExtensionColliders(invisEdgeTilePositions, 11);
    }

    private void CreateEdgeBlockExtensionColliders(List<Vector2Int> tilePositions, int layerToAssign)
    {
                    // Sort points to ensure proper boundary creation
        tilePositions.Sort((a, b) =>
        {
            // Ordering by x then y leaves each left or right list ascending in y and each bottom
            // or top list ascending in x, which run linking depends on; the sort also reorders
            // invisEdgeTilePositions in place.
            if (a.x == b.x)
                return a.y.CompareTo(b.y);
            return a.x.CompareTo(b.x);
        });

        List<Vector2Int> minXBoxes = new List<Vector2Int>(); // grid tile positions with opposing x-values from the center gnomonic plane
        List<Vector2Int> maxXBoxes = new List<Vector2Int>();
        List<Vector2Int> minYBoxes = new List<Vector2Int>(); 
        List<Vector2Int> maxYBoxes = new List<Vector2Int>();
        foreach(var tilePos in tilePositions)
        {
            // The else-if chain sends each outside cell to exactly one list, testing the x borders
            // first.
            if(tilePos.x == tileMinX - 1)
                minXBoxes.Add(tilePos);
            else if(tilePos.x == tileMaxX + 1)
                maxXBoxes.Add(tilePos);
            else if(tilePos.y == tileMinY - 1)
                minYBoxes.Add(tilePos);
            else if(tilePos.y == tileMaxY + 1)
                maxYBoxes.Add(tilePos);
            
        }

        // Left and right borders are vertical, so their runs link along y, while bottom and top
        // runs link along x.
        List<List<Vector2Int>> minXBoxesUncombined = LinkYAxis(minXBoxes);
        List<List<Vector2Int>> maxXBoxesUncombined = LinkYAxis(maxXBoxes);
        List<List<Vector2Int>> minYBoxesUncombined = LinkXAxis(minYBoxes);
        List<List<Vector2Int>> maxYBoxesUncombined = LinkXAxis(maxYBoxes);

        // The list is replaced rather than appended to, so it holds only the boxes made by this
        // call.
        CombinedSpawnedGameObjects = new List<GameObject>();
        CombinedSpawnedGameObjects.AddRange(GenerateEdgeBoxes(minXBoxesUncombined, layerToAssign));
        CombinedSpawnedGameObjects.AddRange(GenerateEdgeBoxes(maxXBoxesUncombined, layerToAssign));
        CombinedSpawnedGameObjects.AddRange(GenerateEdgeBoxes(minYBoxesUncombined, layerToAssign));
        CombinedSpawnedGameObjects.AddRange(GenerateEdgeBoxes(maxYBoxesUncombined, layerToAssign));

    }

    private List<GameObject> GenerateEdgeBoxes(List<List<Vector2Int>> edgeRuns, int layerToAssign)
    {
        List<GameObject> EdgeGameObjects = new List<GameObject>();
        foreach(var box in edgeRuns)
        {
                    // Create mesh and GameObject
            GameObject CustomBoxGameObject = new GameObject("BoxColliderEdgeObject");
            CustomBoxGameObject.layer = layerToAssign;
            CustomBoxGameObject.transform.position = Vector3.zero;
            CustomBoxGameObject.AddComponent<BoxCollider>();
            BoxCollider collider = CustomBoxGameObject.GetComponent<BoxCollider>();
            collider.material = frictionlessMaterial;
            // The size spans the run's first to last cell minus 0.03, with z 0.5 doubled by the
            // local z scale of 2. Example: run (-11,2)..(-11,5) gives size (0.97, 3.97, 0.5) and
            // local position (-10.5, 4, 0.6).
            collider.size = new Vector3(box[box.Count - 1].x - box[0].x + 0.97f, box[box.Count - 1].y - box[0].y + 0.97f, 0.5f);
            CustomBoxGameObject.transform.parent = transform;
            CustomBoxGameObject.transform.localScale = new Vector3(1, 1, 2);
            // Adding 0.5 moves from cell index to cell centre, matching the 0.5 offset used for
            // the mesh colliders.
            CustomBoxGameObject.transform.localPosition = new Vector3((box[0].x + box[box.Count - 1].x) / 2f, (box[0].y + box[box.Count - 1].y) / 2f, 0) + new Vector3(0.5f,0.5f,0.6f);
            CustomBoxGameObject.transform.localRotation = Quaternion.identity;
            EdgeGameObjects.Add(CustomBoxGameObject);
        }

        return EdgeGameObjects;
    }

    /// <summary>
    /// Splits positions ordered by y into runs, each next cell exactly one above the last; any gap
    /// or repeated y starts a new run. Only y is compared, so it is used on lists that share one x.
    /// </summary>
    private List<List<Vector2Int>> LinkYAxis(List<Vector2Int> tilePositions)
    {
        var boxes = new List<List<Vector2Int>>();

        foreach (var tile in tilePositions)
        {
            if(boxes.Count != 0)
            {
                var lastBox = boxes[boxes.Count-1];
            
                if (lastBox[lastBox.Count - 1].y + 1 == tile.y)
                {
                    boxes[boxes.Count-1].Add(tile);
                    continue;
                }
            }
                boxes.Add(new List<Vector2Int> { tile });
            
        }

        return boxes;
    }

    /// <summary>
    /// Same linking along x: x values 1, 2, 3, 7 give the runs [1..3] and [7].
    /// </summary>
    private List<List<Vector2Int>> LinkXAxis(List<Vector2Int> tilePositions)
    {
        var edges = new List<List<Vector2Int>>();

        foreach (var tile in tilePositions)
        {
            if(edges.Count != 0)
            {
                var lastBox = edges[edges.Count-1];
            
                if (lastBox[lastBox.Count - 1].x + 1 == tile.x)
                {
                    edges[edges.Count-1].Add(tile);
                    continue;
                }
            }
                edges.Add(new List<Vector2Int> { tile });
            
        }

        return edges;
    }

    /// <summary>
    /// Each outline contour becomes its own extruded MeshCollider child; moveInward swaps the
    /// height for 0.4 and the local z of -1 for 0.2.
    /// </summary>
    private void CreateMeshes(List<Vector2Int> tilePositions, int layerToAssign, bool moveInward = false)
    {
        List<List<Vector2>> contours = Calculate2DContours(tilePositions);

        foreach (var contour in contours)
        {

            Mesh mesh = GenerateMeshFromContour(contour, moveInward? 0.4f : extrusionHeight);
            GameObject newColliderGameObject = new GameObject("MeshColliderObject");
            newColliderGameObject.layer = layerToAssign;
            newColliderGameObject.transform.position = Vector3.zero;
            newColliderGameObject.AddComponent<MeshFilter>().mesh = mesh;
            newColliderGameObject.AddComponent<MeshCollider>().sharedMesh = mesh;
            newColliderGameObject.GetComponent<MeshCollider>().material = frictionlessMaterial;
            newColliderGameObject.transform.parent = transform;
            newColliderGameObject.transform.localScale = new Vector3(1,1,2);
            // Contour corners lie at tile ±0.5, so this offset puts them on cell edges: tile (2,3)
            // spans x 2..3 and y 3..4.
            newColliderGameObject.transform.localPosition = new Vector3(0.5f,0.5f,-1);
            if(moveInward)
            {
                newColliderGameObject.transform.localPosition = new Vector3(0.5f,0.5f,0.2f);
            }
            newColliderGameObject.transform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Each tile adds four directed edges running counter-clockwise. An edge shared by two
    /// neighbours arrives once in each direction and cancels, so only the outline survives. For
    /// tiles (0,0) and (1,0), the middle edge cancels, leaving a six-point loop that keeps
    /// (0.5,±0.5) as collinear vertices.
    /// </summary>
    private List<List<Vector2>> Calculate2DContours(List<Vector2Int> tilePositions)
    {
        List<Point> points = new List<Point>();

        // Create points for each tile and connect them in a loop
        foreach (var tile in tilePositions)
        {
            Vector2 bottomLeft = new Vector2(tile.x - 0.5f, tile.y - 0.5f);
            Vector2 bottomRight = new Vector2(tile.x + 0.5f, tile.y - 0.5f);
            Vector2 topRight = new Vector2(tile.x + 0.5f, tile.y + 0.5f);
            Vector2 topLeft = new Vector2(tile.x - 0.5f, tile.y + 0.5f);

            // Add edges to form a loop
            AddPointConnection(points, bottomLeft, bottomRight);
            AddPointConnection(points, bottomRight, topRight);
            AddPointConnection(points, topRight, topLeft);
            AddPointConnection(points, topLeft, bottomLeft);
        }

        // Remove and Add points to avoid same-direction Vector2 calculation error
        points = RemovedCenterPoints(points);
        // Runs after the removal step, so only outline points are split.
        points = CornerPointSplit(points);

        return ContoursFromPoints(points);
    }

    // to split 2-way points in the same position
    private List<Point> CornerPointSplit(List<Point> points)
    {
        // A point with two outgoing edges occurs where two tiles meet only at a corner. The second
        // edge moves to a new point at the same position, and the first predecessor in list order
        // that pointed to the original is redirected to it. Each point then has one incoming and
        // one outgoing edge.
        List<Point> generatedPoints = new List<Point>(points);

        foreach(var point in generatedPoints)
        {
            if(point.NextPoints.Count == 2)
            {
                generatedPoints.Add(new Point(point.position));    // appending new point to the end of collection
                Point newSplitPoint = generatedPoints[generatedPoints.Count - 1];
                newSplitPoint.NextPoints.Add(point.NextPoints[1]);      //assign another direction of the point immediately
                point.NextPoints.RemoveAt(1);

                foreach(var p in points)
                {
                    if(p.NextPoints.Contains(point))
                    {
                        p.NextPoints.Remove(point);
                        p.NextPoints.Add(newSplitPoint);
                        break;
                    }
                }
                // The list was just grown, so enumeration stops here and the scan restarts from
                // the beginning; the recursion ends when no point has two outgoing edges.
                return CornerPointSplit(generatedPoints);
            }
        }
        return generatedPoints;
    }

    /// <summary>
    /// Drops points with no outgoing edge, which are interior corners whose edges all cancelled;
    /// Calculate2DContours calls it without the position filter.
    /// </summary>
    private List<Point> RemovedCenterPoints(List<Point> points, List<Vector2> centerVector2Positions = null)
    {
        List<Point> filteredPoints = new List<Point>(points);

        foreach(var p in points)
        {
            if(centerVector2Positions != null && centerVector2Positions.Contains(p.position))
                filteredPoints.Remove(p);
            if(p.NextPoints.Count == 0)
                filteredPoints.Remove(p);
        }

        return filteredPoints;
    }

    /// <summary>
    /// Finds or creates the points at both ends, then either removes the opposite edge if it
    /// already exists or records currentVector to nextVector as a new edge.
    /// </summary>
    private void AddPointConnection(List<Point> points, Vector2 currentVector, Vector2 nextVector)
    {
        Point currentPoint = null;
        Point nextPoint = null;

        foreach (var p in points)
        {
            if (p.position == nextVector)
                nextPoint = p;
        }

        if (nextPoint == null)
        {
            points.Add(new Point(nextVector));
            nextPoint = points[points.Count - 1];
        }
        
        foreach(var p in points)
        {
            if(p.position == currentVector)
                currentPoint = p;
        }
        
        if (currentPoint == null)
        {
            points.Add(new Point(currentVector));
            currentPoint = points[points.Count - 1];
        }

        // check if reverse direction exists
        if(nextPoint.NextPoints.Contains(currentPoint))
        {
            nextPoint.NextPoints.Remove(currentPoint);
        }
        else // forward
            currentPoint.NextPoints.Add(nextPoint);
    }

    /// <summary>
    /// Starting from each unvisited point, it follows NextPoints[0] until it reaches a visited
    /// point, giving one closed loop per outline; a single tile at (2,3) yields the four corners
    /// (1.5,2.5), (2.5,2.5), (2.5,3.5), (1.5,3.5).
    /// </summary>
    private List<List<Vector2>> ContoursFromPoints(List<Point> points)
    {
        List<List<Vector2>> newContours = new List<List<Vector2>>();
        foreach(var p in points)
        {
            if(!p.contoured)
            {
                p.contoured = true;
                List<Vector2> positions = new List<Vector2> { p.position };
                RecursiveAddNextPoint(positions, p.NextPoints[0]);
                newContours.Add(positions);
            }
        }
        return newContours;
    }

    /// <summary>
    /// Recursion depth equals the contour's point count.
    /// </summary>
    private void RecursiveAddNextPoint(List<Vector2> contour, Point nextPoint)
    {
        if(!nextPoint.contoured)
        {
            nextPoint.contoured = true;
            contour.Add(nextPoint.position);
            RecursiveAddNextPoint(contour, nextPoint.NextPoints[0]);
        }
        else
            return;
    }

    /// <summary>
    /// Extrudes the contour into side walls only, with no top or bottom caps: a bottom ring at z 0,
    /// a top ring at height, and two triangles per edge. A four-point contour gives 8 vertices and
    /// 8 triangles, the last edge wrapping from index 3 back to 0.
    /// </summary>
    private Mesh GenerateMeshFromContour(List<Vector2> points, float height)
    {
        var vertices = new List<Vector3>();
        var triangles = new List<int>();

        // Add bottom vertices
        for (int i = 0; i < points.Count; i++)
        {
            vertices.Add(new Vector3(points[i].x, points[i].y, 0));
        }

        // Add top vertices
        int topStartIndex = points.Count;
        for (int i = 0; i < points.Count; i++)
        {
            vertices.Add(new Vector3(points[i].x, points[i].y, height));
        }

        // Add side triangles
        for (int i = 0; i < points.Count; i++)
        {
            int nextIndex = (i + 1) % points.Count;

            triangles.Add(i);
            triangles.Add(nextIndex);
            triangles.Add(topStartIndex + i);

            triangles.Add(topStartIndex + i);
            triangles.Add(nextIndex);
            triangles.Add(topStartIndex + nextIndex);
        }

        Mesh mesh = new Mesh
        {
            vertices = vertices.ToArray(),
            triangles = triangles.ToArray()
        };
        mesh.RecalculateNormals();
        return mesh;
    }

    /// <summary>
    /// Vertex of the outline graph: NextPoints holds its outgoing edges, and contoured marks it
    /// once a contour has been traced through it.
    /// </summary>
    private class Point
    {
        public Vector2 position {get; private set;} // readonly
        public List<Point> NextPoints {get; set;} // if more than one - means we are at the corner, thus with have to split and assign next points

        public bool contoured = false;

        public Point(Vector2 position)
        {
            this.position = position;
            NextPoints = new List<Point>();
            contoured = false;
        }
    }
}
