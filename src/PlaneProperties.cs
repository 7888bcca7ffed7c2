/*
 * Builds a ring of boundary objects around this plane when it wakes. Awake takes both prefabs and,
 * for a platonic solid, the side count and distance from the PlaneManager on the parent, then
 * creates one boundary and one object boundary per side. Each is placed under the first child and
 * turned by equal angle steps around the forward axis. Only the plain boundaries are kept in the
 * list and given indices.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlaneProperties : MonoBehaviour
{
    GameObject boundaryPrefab;
    GameObject objectBoundaryPrefab;
    PlaneManager planeManager;
    public int sidesNum = -1;
    public float sideDist = 10;
    public List<GameObject> boundaries = new List<GameObject>();
    public int index;

    private void Awake()
    {
        // Needs a parent holding a PlaneManager. With the default sidesNum of -1 and no override,
        // both loops run zero times.
        planeManager = transform.parent.GetComponent<PlaneManager>();
        boundaryPrefab = planeManager.boundaryPrefab;
        objectBoundaryPrefab = planeManager.objectBoundaryPrefab;
        
        if (planeManager.isPlatonicSolid)
        {
            sidesNum = planeManager.regularSidesNum;
            sideDist = planeManager.sideDist; 
        }
        
        CreateAllBoundaries();
        CreateAllObjectBoundaries();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void CreateAllBoundaries()
    {
        // i runs from -1 to sidesNum - 2, giving sidesNum boundaries; with 4 sides that is -1, 0,
        // 1, 2.
        for(int i = -1; i < sidesNum - 1; i ++)
        {
            boundaries.Add(NewBoundary(i));
        }

        for (int i = 0; i < boundaries.Count; i++)
        {
            // The index is the list position, so the boundary made for i = -1 gets index 0.
            boundaries[i].GetComponent<BoundaryProperties>().index = i;
        }
    }

    void CreateAllObjectBoundaries()
    {
        for (int i = -1; i < sidesNum - 1; i++)
        {
            // With 4 sides and i = 1 the rotation is 90 degrees about forward, which turns
            // Vector3.down into Vector3.right, matching the "Right" name.
            Quaternion rotation = Quaternion.AngleAxis(-i * (360.0f / sidesNum), -Vector3.forward);

            GameObject boundary = Instantiate(objectBoundaryPrefab, Vector3.zero, Quaternion.identity);
            // Requires this object to have at least one child.
            boundary.transform.SetParent(transform.GetChild(0));

            if (i == -1)
            {
                boundary.transform.name = "ObjectBoundaryLeft";
            }
            else if (i == 0)
            {
                boundary.transform.name = "ObjectBoundaryDown";
            }
            else if(i == 1)
            {
                boundary.transform.name = "ObjectBoundaryRight";
            }
            else
            {
                boundary.transform.name = "ObjectBoundaryOthers";
            }

            boundary.transform.localRotation = rotation * Quaternion.identity;
            // Sits sideDist + 0.5 out along the turned down direction, 10.5 units for a sideDist
            // of 10; these objects are not stored in any list.
            boundary.transform.localPosition = rotation * Vector3.down * (sideDist + 0.5f);
        }
    }

    GameObject NewBoundary(int position)
    {
        Quaternion rotation = Quaternion.AngleAxis(-position * (360.0f / sidesNum), -Vector3.forward);

        GameObject boundary = Instantiate(boundaryPrefab, Vector3.zero, Quaternion.identity);
        boundary.transform.SetParent(transform.GetChild(0));

        if(position == -1)
        {
            boundary.transform.name = "BoundaryLeft";
        }
        else if (position == 0)
        {
            boundary.transform.name = "BoundaryDown";
        }
        else if (position == 1)
        {
            boundary.transform.name = "BoundaryRight";
        }
        else
        {
            boundary.transform.name = "BoundaryOthers";
        }
 
        boundary.transform.localRotation = rotation * Quaternion.identity;
        boundary.transform.localPosition = rotation * Vector3.down * (sideDist + 0.5f);

        return boundary;
    }
}
