/*
 * Turns this object's tilemap into level geometry and stacked visual copies. Awake records the
 * occupied cells at z 0 and, if generateColliders is set, traces their outline into closed loops
 * and extrudes each loop into a wall mesh that serves as both mesh and collider. Start spawns
 * shrinking, fading copies of the tiles under the parent, which InterpolateEffects later blends
 * between a collapsed and a spread-out layout. The outline comes from a graph of directed cell
 * edges in which edges shared by neighbouring cells cancel out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class BlockPropertiesLevels : MonoBehaviour
{
    public bool generateColliders = true;
    public Tilemap tilemap;
    /// <summary>
    /// Filled once in Awake with the cells that held a tile at that moment; tiles added later are
    /// not included.
    /// </summary>
    private List<Vector3Int> ExistingTilesPos = new();

    public GameObject BoxColliderPrefab;
    public GameObject BoxEffects;
    public PhysicMaterial frictionlessMaterial;
    /// <summary>
    /// Entry i is effect layer i, so Start and InterpolateEffects both rely on the list order
    /// matching the layer order.
    /// </summary>
    public List<Transform> SpawnedBoxEffectsTransform = new List<Transform>();

    public float extrusionHeight = 1;
    /// <summary>
    /// Sets how many effect layers are made (strength / .02, truncated) and the alpha of the first
    /// layer.
    /// </summary>
    public float rainbowEffectStrength = .13f;

    private List<GameObject> CombinedSpawnedGameObjects = new();
    /// <summary>
    /// Awake reads only entries 0 and 2 of this list.
    /// </summary>
    List<Color> PlaneColors = new() { new Color(.6f, 1f, 1f), new Color(1f, .7f, .7f), new Color(.7f, .7f, 1f), new Color(.7f, 1f, .7f), new Color(1f, .6f, 1f), new Color(1f, 1f, .6f) };

    #region Standard Methods
    /// <summary>
    /// Scans cellBounds, whose max is exclusive, at z 0 only, so tiles on other z layers are never
    /// recorded or given colliders.
    /// </summary>
    private void Awake()
    {
        tilemap = GetComponent<Tilemap>();
        for (int x = tilemap.cellBounds.min.x; x < tilemap.cellBounds.max.x; x++)
        {
            for (int y = tilemap.cellBounds.min.y; y < tilemap.cellBounds.max.y; y++)
            {
                Vector3Int tilePos = new Vector3Int(x, y, 0);
                if (tilemap.GetTile(tilePos) != null)
                {
                    ExistingTilesPos.Add(tilePos);
                }
            }
        }
        if (generateColliders)
        {
            Generate3DColliders();
        }
        // Alternates the tint by the parity of the parent's truncated x + y: a parent at (3, 4)
        // gives 7, which is odd, so entry 2 is used; a parent at (2, 4) gives entry 0.
        if (gameObject.name == "Blocks")
        {
            var parent = this.transform.parent;
            GetComponent<TilemapRenderer>().material.SetColor("_BaseColor", PlaneColors[Mathf.Abs((int)parent.position.x + (int)parent.position.y) % 2 == 0 ? 0 : 2]);
        }
    }
    private void Start()
    {
        // With strength .13 this makes 6 layers (6.5 truncated).
        for (int i = 0; i < (int)(rainbowEffectStrength / .02f); i++)
        {
            var spawnedEffects = Instantiate(BoxEffects, transform.parent);
            SpawnedBoxEffectsTransform.Add(spawnedEffects.transform);
        }
        for (int i = 0; i < (int)(rainbowEffectStrength / .02f); i++)
        {
            // Layer i sits at z 2(i + 1) with scale 0.96 - 0.04i, so layer 0 is at z 2 with scale
            // 0.96 and layer 5 is at z 12 with scale 0.76.
            SpawnedBoxEffectsTransform[i].localPosition = new Vector3(0, 0, .1f * (i + 1) / .05f);
            SpawnedBoxEffectsTransform[i].localScale = Vector3.one * (.048f - .002f * i) / .05f;

            var tempTilemap = SpawnedBoxEffectsTransform[i].Find("Blocks").GetComponent<Tilemap>();
            CopyTiles(tilemap, tempTilemap);
            // Alpha drops by .02 per layer: .13 for layer 0 down to .03 for layer 5 at the default
            // strength.
            tempTilemap.color = new Color(1f, 1f, 1f, rainbowEffectStrength - .02f * i);
        }

        // Runs after the effect layers exist, and only if a SpecialBlocks component is present.
        GetComponent<SpecialBlocks>()?.InitializeColliders();
    }

    public void InterpolateEffects(bool toGnomonic, float period)
    {
        // Inverting the period makes toGnomonic run the blend backwards, so period 0 gives the
        // full layout and 1 gives the collapsed one.
        if (toGnomonic) period = 1 - period;

        for (int i = 0; i < SpawnedBoxEffectsTransform.Count; i++)
        {
            // As in Start, the targets are divided by .05, so period 1 reaches the layout set in
            // Start.
            SpawnedBoxEffectsTransform[i].localPosition = Vector3.Lerp(Vector3.zero, new Vector3(0, 0, .1f * (i + 1) / .05f), period);
            SpawnedBoxEffectsTransform[i].localScale = Vector3.Lerp(Vector3.one, Vector3.one * (.048f - .002f * i) / .05f, period);

            var tempTilemap = SpawnedBoxEffectsTransform[i].Find("Blocks").GetComponent<Tilemap>();
            tempTilemap.color = Color.Lerp(new Color(1f, 1f, 1f, 0), new Color(1f, 1f, 1f, rainbowEffectStrength - .02f * i), period);
        }
    }

    /// <summary>
    /// Copies every cell in the source bounds, including empty ones, so destination cells inside
    /// that range are cleared where the source has no tile; destination cells outside it are left
    /// as they were.
    /// </summary>
    void CopyTiles(Tilemap sourceTilemap, Tilemap destinationTilemap)
    {
        if (sourceTilemap != null && destinationTilemap != null)
        {
            BoundsInt bounds = sourceTilemap.cellBounds;
            foreach (Vector3Int position in bounds.allPositionsWithin)
            {
                TileBase sourceTile = sourceTilemap.GetTile(position);
                destinationTilemap.SetTile(position, sourceTile);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
    #endregion Standard Methods
    #region 3D Collider
    /// <summary>
    /// Places a prefab at the cell's world centre and stretches it three times along local z.
    /// </summary>
    void CreateTriggers(Vector3Int tilePos)
    {
        var boxCollider = Instantiate(BoxColliderPrefab, tilemap.GetCellCenterWorld(tilePos), Quaternion.identity);
        boxCollider.transform.SetParent(transform);

        boxCollider.transform.localScale = new Vector3(1f, 1, 3);
        boxCollider.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Drops z from each recorded cell and builds the wall meshes on layer 6.
    /// </summary>
    void Generate3DColliders()
    {
        List<Vector2Int> tilePositions = new();
        foreach (Vector3Int tilePos in ExistingTilesPos)
        {
            Vector2Int vector2Position = new Vector2Int(tilePos.x, tilePos.y);
            tilePositions.Add(vector2Position);
        }

        CreateMeshes(tilePositions, 6);
    }
    public void DestroyEdgeBlockExtensionColliders()
    {
        // Destroys each tracked object, then swaps in a fresh empty list so it can be filled
        // again.
        foreach (var gameObject in CombinedSpawnedGameObjects)
        {
            Destroy(gameObject);
        }
        CombinedSpawnedGameObjects = new();
    }
    void CreateMeshes(List<Vector2Int> tilePositions, int layerToAssign, bool moveInward = false)
    {
        var contours = Calculate2DContours(tilePositions);
        foreach (var contour in contours)
        {
            // moveInward uses a fixed .4 height instead of extrusionHeight.
            Mesh mesh = GenerateMeshFromContour(contour, moveInward ? .4f : extrusionHeight);
            var combinedCollider = new GameObject("MeshColliderObject") { layer = layerToAssign };
            combinedCollider.transform.position = Vector3.zero;
            combinedCollider.AddComponent<MeshFilter>().mesh = mesh;
            combinedCollider.AddComponent<MeshCollider>().sharedMesh = mesh;
            combinedCollider.GetComponent<MeshCollider>().material = frictionlessMaterial;
            combinedCollider.transform.parent = transform;
            // The z scale doubles the extrusion, so height 1 placed at z -1 spans local z -1 to 1.
            combinedCollider.transform.localScale = new Vector3(1, 1, 2);
            // Contour corners sit at cell ± .5, so the .5 shift lines the outline up with the cell
            // edges x..x+1 for unit-size cells.
            combinedCollider.transform.localPosition = new Vector3(.5f, .5f, -1);
            if (moveInward)
            {
                combinedCollider.transform.localPosition = new Vector3(.5f, .5f, .2f);
            }
            combinedCollider.transform.localRotation = Quaternion.identity;
        }
    }

    #endregion
    #region Polygon
    /// <summary>
    /// A vertex of the outline graph; NextPoints holds its outgoing edges and contoured marks it as
    /// already walked.
    /// </summary>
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
    List<List<Vector2>> Calculate2DContours(List<Vector2Int> tilePositions)
    {
        List<Point> points = new();

        foreach (Vector2Int tileCenter in tilePositions)
        {
            Vector2 bottomLeft = new Vector2(tileCenter.x - .5f, tileCenter.y - .5f);
            Vector2 bottomRight = new Vector2(tileCenter.x + .5f, tileCenter.y - .5f);
            Vector2 topRight = new Vector2(tileCenter.x + .5f, tileCenter.y + .5f);
            Vector2 topLeft = new Vector2(tileCenter.x - .5f, tileCenter.y + .5f);

            // Each cell adds its four edges counterclockwise, so an edge shared with a neighbour
            // is added once in each direction and AddPointConnection cancels the pair.
            AddPointConnection(points, bottomLeft, bottomRight);
            AddPointConnection(points, bottomRight, topRight);
            AddPointConnection(points, topRight, topLeft);
            AddPointConnection(points, topLeft, bottomLeft);
        }
        points = RemovedCenterPoints(points);
        points = CornerPointSplit(points);
        return ContoursFromPoints(points);
    }

    /// <summary>
    /// A vertex with two outgoing edges is one where two cells touch only at a corner. It is
    /// duplicated: the copy takes the second outgoing edge, and the first point whose NextPoints
    /// contains the original is pointed at the copy instead, so each vertex ends with one outgoing
    /// edge. The method returns right after the Add, so the enumeration never goes on past the
    /// change; the recursion restarts the scan from the beginning on every split.
    /// </summary>
    List<Point> CornerPointSplit(List<Point> points)
    {
        List<Point> NewPoints = new(points);
        foreach (Point point in NewPoints)
        {
            if (point.NextPoints.Count == 2)
            {
                NewPoints.Add(new Point(point.position));
                var newPoint = NewPoints[NewPoints.Count - 1];
                newPoint.NextPoints.Add(point.NextPoints[1]);
                point.NextPoints.RemoveAt(1);
                foreach (var p in points)
                {
                    if (p.NextPoints.Contains(point))
                    {
                        p.NextPoints.Remove(point);
                        p.NextPoints.Add(newPoint);
                        break;
                    }
                }
                return CornerPointSplit(NewPoints);
            }
        }
        return NewPoints;
    }

    /// <summary>
    /// Points whose edges all cancelled lie inside a filled area and are dropped here. Boundary
    /// points have as many incoming as outgoing edges, so none of them are lost.
    /// Calculate2DContours passes no centre positions.
    /// </summary>
    List<Point> RemovedCenterPoints(List<Point> points, List<Vector2> centerVector2Positions = null)
    {
        List<Point> NewPoints = new(points);
        foreach (Point point in points)
        {
            if (centerVector2Positions != null && centerVector2Positions.Contains(point.position))
            {
                NewPoints.Remove(point);
            }
            if (point.NextPoints.Count == 0)
            {
                NewPoints.Remove(point);
            }
        }
        return NewPoints;
    }

    /// <summary>
    /// Finds or creates both endpoints. If the reverse edge next→current already exists, the
    /// neighbouring cell has added the same side, so it is removed instead of adding current→next.
    /// For example, cells (0,0) and (1,0) share the side between (.5,-.5) and (.5,.5).
    /// </summary>
    void AddPointConnection(List<Point> points, Vector2 currentVector, Vector2 nextVector)
    {
        Point next = null;
        foreach (Point point in points)
        {
            if (point.position == nextVector)
            {
                next = point;
            }
        }
        if (next == null)
        {
            points.Add(new Point(nextVector));
            next = points[points.Count - 1];
        }

        Point current = null;
        foreach (Point point in points)
        {
            if (point.position == currentVector)
            {
                current = point;
            }
        }
        if (current == null)
        {
            points.Add(new Point(currentVector));
            current = points[points.Count - 1];
        }

        if (next.NextPoints.Contains(current))
        {
            next.NextPoints.Remove(current);
        }
        else
        {
            current.NextPoints.Add(next);
        }
    }

    /// <summary>
    /// Each unvisited point starts a loop. The walk follows NextPoints[0] until it returns to an
    /// already visited point, so every remaining point ends up in exactly one contour.
    /// </summary>
    List<List<Vector2>> ContoursFromPoints(List<Point> points)
    {
        List<List<Vector2>> contours = new();
        foreach (var point in points)
        {
            if (point.contoured == false)
            {
                point.contoured = true;
                List<Vector2> newContour = new List<Vector2> { point.position };
                RecursiveAddNextPoint(newContour, point.NextPoints[0]);
                contours.Add(newContour);
            }
        }
        return contours;
    }

    void RecursiveAddNextPoint(List<Vector2> contour, Point nextPoint)
    {
        if (nextPoint.contoured == false)
        {
            nextPoint.contoured = true;
            contour.Add(nextPoint.position);
            RecursiveAddNextPoint(contour, nextPoint.NextPoints[0]);
        }
    }


    #endregion Polygon
    #region Generate Mesh
    /// <summary>
    /// Builds only the side walls of the extruded loop, with no end caps. A ring of n points gives
    /// 2n vertices: the first n at z 0 and the second n at the given height. It also gives 2n
    /// triangles, so a single cell gives 8 vertices and 8 triangles.
    /// </summary>
    Mesh GenerateMeshFromContour(List<Vector2> points, float height)
    {
        List<Vector3> vertices = new();
        List<int> triangles = new();

        int topStartIndex = 0;
        for (int i = 0; i < points.Count; i++)
        {
            Vector3 vertex = new Vector3(points[i].x, points[i].y, 0);
            vertices.Add(vertex);
        }

        int bottomStartIndex = points.Count;
        for (int i = 0; i < points.Count; i++)
        {
            Vector3 vertex = new Vector3(points[i].x, points[i].y, height);
            vertices.Add(vertex);
        }

        for (int i = 0; i < points.Count; i++)
        {
            // The modulo wraps the last point back to the first, which closes the loop.
            int nextIndex = (i + 1) % points.Count;
            triangles.Add(topStartIndex + i);
            triangles.Add(topStartIndex + nextIndex);
            triangles.Add(bottomStartIndex + i);
            triangles.Add(bottomStartIndex + i);
            triangles.Add(topStartIndex + nextIndex);
            triangles.Add(bottomStartIndex + nextIndex);
        }
        Mesh mesh = new Mesh
        {
            vertices = vertices.ToArray(),
            triangles = triangles.ToArray()
        };

        // Normals follow the winding of the two triangles per quad, so reversing their index order
        // flips which way the walls face.
        mesh.RecalculateNormals();

        return mesh;
    }
    #endregion Generate Mesh

    /// <summary>
    /// Returns the list Awake filled, not a copy, so changes a caller makes to it are visible here.
    /// </summary>
    public List<Vector3Int> GetExistingTilesPos() => ExistingTilesPos;
}
