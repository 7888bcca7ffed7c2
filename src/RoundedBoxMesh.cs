/*
 * Builds convex mesh colliders shaped as rounded squares extruded along z, one for each child
 * whose name starts with ObjectSprite. CreateRoundedBoxMeshesFromChildren walks the direct
 * children and has CreateRoundedBoxMesh trace a closed rounded-square outline centred on each
 * child's local x and y. GenerateMeshFromContour extrudes that outline into a side-wall mesh, and
 * CreateMeshCollider attaches it as a new convex MeshCollider using frictionlessMaterial. Each
 * call adds colliders without removing earlier ones.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoundedBoxMesh : MonoBehaviour
{
    public float boxNormalSize = 0.99f;
    [HideInInspector]
    public float boxCurrentSize = 0.99f;
    [HideInInspector]
    public float extrusionHeight = 0.3f;
    /// <summary>
    /// cornerRadius should not exceed half the box size. cornerPoints is the number of arc points
    /// placed between the straight edges at each corner.
    /// </summary>
    public float cornerRadius = 0.1f;
    public int cornerPoints = 4;

    public PhysicMaterial frictionlessMaterial;

    void Start()
    {
    }


    // loops through all ObjectSprite children and creates a rounded box mesh collider for each
    public List<Vector2> CreateRoundedBoxMeshesFromChildren(float boxSize)
    {
        // Local x and y of each matched child, in child order, returned to the caller.
        List<Vector2> PositionList = new List<Vector2>();
        List<CombineInstance> combineList = new List<CombineInstance>();

        foreach (Transform child in transform)
        {
            // Only direct children are visited, since foreach over a Transform does not descend
            // into grandchildren.
            if (child.gameObject.name.StartsWith("ObjectSprite"))
            {
                
                PositionList.Add(new Vector2(child.localPosition.x, child.localPosition.y));
                
                Mesh combinedMesh = CreateRoundedBoxMesh(boxSize, child.localPosition.x, child.localPosition.y);

                CreateMeshCollider(combinedMesh);


            }
        }


        return PositionList;
    }



    /// <summary>
    /// Traces the outline counterclockwise, starting along the bottom edge. Each side contributes
    /// its two straight-edge endpoints followed by the arc points leading into the next side, so
    /// cornerPoints = 4 gives 4·(2+4) = 24 points. Arc angles are i·90°/(cornerPoints+1) for i = 1
    /// to cornerPoints (18°, 36°, 54° and 72° for 4); 0° and 90° are skipped because the edge
    /// endpoints already sit there.
    /// </summary>
    public Mesh CreateRoundedBoxMesh(float boxSize, float offsetX = 0f, float offsetY = 0f)
    {
        // Records the size used for the most recently built mesh.
        boxCurrentSize = boxSize;
        float halfSize = boxSize / 2;
        // Half-length of each straight edge: boxSize 0.99 with radius 0.1 gives 0.395.
        float halfSizeMinusRadius = halfSize - cornerRadius;

        List<Vector2> points = new List<Vector2>();

        // Bottom-left corner
        points.Add(new Vector2(-halfSizeMinusRadius + offsetX, -halfSize + offsetY)); // Start P
        points.Add(new Vector2(halfSizeMinusRadius + offsetX, -halfSize + offsetY));  // End P

        for (int i = 1; i < cornerPoints + 1; i++)
        {
            // At 90° this formula would land on (halfSize, −halfSizeMinusRadius), the start point
            // of the next edge, which is what closes the arc.
            points.Add(new Vector2(halfSizeMinusRadius + cornerRadius * Mathf.Sin(Mathf.PI * 0.5f * i / (cornerPoints + 1f)) + offsetX, -halfSize + cornerRadius * (1 - Mathf.Cos(Mathf.PI * 0.5f * i / (cornerPoints + 1f))) + offsetY));
        }

        // Bottom-right corner
        points.Add(new Vector2(halfSize + offsetX, -halfSizeMinusRadius + offsetY));  // Start Q
        points.Add(new Vector2(halfSize + offsetX, halfSizeMinusRadius + offsetY));   // End Q

        for (int i = 1; i < cornerPoints + 1; i++)
        {
            points.Add(new Vector2(halfSize + cornerRadius * (Mathf.Cos(Mathf.PI * 0.5f * i / (cornerPoints + 1f)) - 1) + offsetX, halfSizeMinusRadius + cornerRadius * Mathf.Sin(Mathf.PI * 0.5f * i / (cornerPoints + 1f)) + offsetY));
        }

        // Top-right corner
        points.Add(new Vector2(halfSizeMinusRadius + offsetX, halfSize + offsetY));   // Start R
        points.Add(new Vector2(-halfSizeMinusRadius + offsetX, halfSize + offsetY));  // End R

        for (int i = 1; i < cornerPoints + 1; i++)
        {
            points.Add(new Vector2(-halfSizeMinusRadius + cornerRadius * -Mathf.Sin(Mathf.PI * 0.5f * i / (cornerPoints + 1f)) + offsetX, halfSize + cornerRadius * (Mathf.Cos(Mathf.PI * 0.5f * i / (cornerPoints + 1f)) - 1) + offsetY));
        }

        // Top-left corner
        points.Add(new Vector2(-halfSize + offsetX, halfSizeMinusRadius + offsetY));  // Start S
        points.Add(new Vector2(-halfSize + offsetX, -halfSizeMinusRadius + offsetY)); // End S

        for (int i = 1; i < cornerPoints + 1; i++)
        {
            points.Add(new Vector2(-halfSize + cornerRadius * (1 - Mathf.Cos(Mathf.PI * 0.5f * i / (cornerPoints + 1f))) + offsetX, -halfSizeMinusRadius + cornerRadius * -Mathf.Sin(Mathf.PI * 0.5f * i / (cornerPoints + 1f)) + offsetY));
        }

        return GenerateMeshFromContour(points, extrusionHeight);
    }

    /// <summary>
    /// The last MeshCollider on the object is taken as the one just added. Marking it convex makes
    /// Unity collide against the mesh's convex hull, so the open side-wall shell behaves as a solid
    /// rounded prism.
    /// </summary>
    public void CreateMeshCollider(Mesh combinedMesh)
    {
        gameObject.AddComponent<MeshCollider>().sharedMesh = combinedMesh;

        MeshCollider[] colliders = gameObject.GetComponents<MeshCollider>();
        MeshCollider newCollider = colliders[colliders.Length - 1];

        newCollider.material = frictionlessMaterial;

        newCollider.convex = true;
    }
    /// <summary>
    /// Duplicates the contour at z = 0 and z = height and stitches each pair of neighbouring points
    /// with two triangles. Only side walls are built, with no end caps: 24 points give 48 vertices
    /// and 48 triangles.
    /// </summary>
    private Mesh GenerateMeshFromContour(List<Vector2> points, float height)
    {
        List<Vector3> vertices = new List<Vector3>();
        List<int> triangles = new List<int>();

        int topLayerStartIndex = 0;

        // Add the top and bottom layers
        for (int i = 0; i < points.Count; i++)
        {
            Vector3 topPoint = new Vector3(points[i].x, points[i].y, 0);
            vertices.Add(topPoint);
        }

        int bottomLayerStartIndex = points.Count;
        for (int i = 0; i < points.Count; i++)
        {
            Vector3 bottomPoint = new Vector3(points[i].x, points[i].y, height);
            vertices.Add(bottomPoint);
        }

        // Connect the edges with triangles
        for (int i = 0; i < points.Count; i++)
        {
            // The modulo wraps the last point back to the first, closing the wall.
            int nextIndex = (i + 1) % points.Count;

            // Top triangle
            triangles.Add(topLayerStartIndex + i);
            triangles.Add(topLayerStartIndex + nextIndex);
            triangles.Add(bottomLayerStartIndex + i);

            // Bottom triangle
            triangles.Add(bottomLayerStartIndex + i);
            triangles.Add(topLayerStartIndex + nextIndex);
            triangles.Add(bottomLayerStartIndex + nextIndex);
        }

        Mesh mesh = new Mesh
        {
            vertices = vertices.ToArray(),
            triangles = triangles.ToArray()
        };
        mesh.RecalculateNormals();

        return mesh;
    }
}
