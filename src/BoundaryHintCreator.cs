/*
 * Finds the gaps along the four outer edges of a 20x20 tile area and places one stretched glow
 * hint over each run of consecutive edge cells that no active block touches. Start gathers the
 * block components under the parent. CreateBoundaryHints projects the tiles of blocks that are
 * switched on to 2D and marks the outside neighbour of every tile on an edge.
 * CreateBoundaryHintsObjects subtracts those marks from each full outside row or column and groups
 * what is left into runs. It then spawns one BoundaryHint per run, handing it the camera script
 * found in Start. RecreateBoundaryHints destroys the previous hints before building them again.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class BoundaryHintCreator : MonoBehaviour
{
    private bool generateGapGlows = true;
    public GameObject GlowHintPrefab;
    private List<BlockProperties> BPs = new();
    private List<BlockPropertiesLevels> BPLs = new();
    /// <summary>
    /// These four bounds enclose the inclusive play area: x and y each run from -10 to 9, which is
    /// 20 cells per side.
    /// </summary>
    private int tileMinX = -10;
    private int tileMinY = -10;
    private int tileMaxX = 9;
    private int tileMaxY = 9;
    private List<Vector2Int> markedTilePositions = new();
    private List<GameObject> CombinedGlowHintGameObjects = new();
    private List<List<Vector2Int>> oppositeMinXBoxes;
    private List<List<Vector2Int>> oppositeMaxXBoxes;
    private List<List<Vector2Int>> oppositeMinYBoxes;
    private List<List<Vector2Int>> oppositeMaxYBoxes;
    /// <summary>
    /// The column just left of the area (x = -11), one entry for each y from -10 to 9; the other
    /// three lists cover the right column, bottom row and top row the same way.
    /// </summary>
    private List<Vector2Int> allMinXTilePositions = new List<Vector2Int>
    {
        new Vector2Int(-11, -10),
        new Vector2Int(-11, -9),
        new Vector2Int(-11, -8),
        new Vector2Int(-11, -7),
        new Vector2Int(-11, -6),
        new Vector2Int(-11, -5),
        new Vector2Int(-11, -4),
        new Vector2Int(-11, -3),
        new Vector2Int(-11, -2),
        new Vector2Int(-11, -1),
        new Vector2Int(-11, 0),
        new Vector2Int(-11, 1),
        new Vector2Int(-11, 2),
        new Vector2Int(-11, 3),
        new Vector2Int(-11, 4),
        new Vector2Int(-11, 5),
        new Vector2Int(-11, 6),
        new Vector2Int(-11, 7),
        new Vector2Int(-11, 8),
        new Vector2Int(-11, 9),
    };
    private List<Vector2Int> allMaxXTilePositions = new List<Vector2Int>
    {
        new Vector2Int(10, -10),
        new Vector2Int(10, -9),
        new Vector2Int(10, -8),
        new Vector2Int(10, -7),
        new Vector2Int(10, -6),
        new Vector2Int(10, -5),
        new Vector2Int(10, -4),
        new Vector2Int(10, -3),
        new Vector2Int(10, -2),
        new Vector2Int(10, -1),
        new Vector2Int(10, 0),
        new Vector2Int(10, 1),
        new Vector2Int(10, 2),
        new Vector2Int(10, 3),
        new Vector2Int(10, 4),
        new Vector2Int(10, 5),
        new Vector2Int(10, 6),
        new Vector2Int(10, 7),
        new Vector2Int(10, 8),
        new Vector2Int(10, 9),
    };
    private List<Vector2Int> allMinYTilePositions = new List<Vector2Int>
    {
        new Vector2Int(-10, -11),
        new Vector2Int(-9, -11),
        new Vector2Int(-8, -11),
        new Vector2Int(-7, -11),
        new Vector2Int(-6, -11),
        new Vector2Int(-5, -11),
        new Vector2Int(-4, -11),
        new Vector2Int(-3, -11),
        new Vector2Int(-2, -11),
        new Vector2Int(-1, -11),
        new Vector2Int(0, -11),
        new Vector2Int(1, -11),
        new Vector2Int(2, -11),
        new Vector2Int(3, -11),
        new Vector2Int(4, -11),
        new Vector2Int(5, -11),
        new Vector2Int(6, -11),
        new Vector2Int(7, -11),
        new Vector2Int(8, -11),
        new Vector2Int(9, -11),
    };
    private List<Vector2Int> allMaxYTilePositions = new List<Vector2Int>
    {
        new Vector2Int(-10, 10),
        new Vector2Int(-9, 10),
        new Vector2Int(-8, 10),
        new Vector2Int(-7, 10),
        new Vector2Int(-6, 10),
        new Vector2Int(-5, 10),
        new Vector2Int(-4, 10),
        new Vector2Int(-3, 10),
        new Vector2Int(-2, 10),
        new Vector2Int(-1, 10),
        new Vector2Int(0, 10),
        new Vector2Int(1, 10),
        new Vector2Int(2, 10),
        new Vector2Int(3, 10),
        new Vector2Int(4, 10),
        new Vector2Int(5, 10),
        new Vector2Int(6, 10),
        new Vector2Int(7, 10),
        new Vector2Int(8, 10),
        new Vector2Int(9, 10),
    };

    GnomonicCameraScript gnomonicCameraScript;
    GnomonicCameraScriptLevelMap gnomonicCameraScriptLevelMap;

    /// <summary>
    /// Chooses which camera script and which block component type are looked up, and is passed on
    /// to every spawned hint.
    /// </summary>
    [SerializeField]
    private bool isLevelMap;

    private void Start()
    {
        if (!isLevelMap)
        {
            gnomonicCameraScript = FindObjectOfType<GnomonicCameraScript>();
            // Only blocks that share this object's parent are considered.
            BPs = transform.parent.GetComponentsInChildren<BlockProperties>().ToList();
        } else
        {
            gnomonicCameraScriptLevelMap = FindObjectOfType<GnomonicCameraScriptLevelMap>();
            BPLs = transform.parent.GetComponentsInChildren<BlockPropertiesLevels>().ToList();
        }
        if (generateGapGlows)
        {
            CreateBoundaryHints();
        }
    }

    private void CreateBoundaryHints()
    {
        var markedTilePositionStaging = new List<Vector2Int>();
        if (!isLevelMap)
        {
            foreach (BlockProperties BP in BPs)
            {
                if (IsToggledOn(BP))
                {
                    foreach (Vector3Int pos3 in BP.GetExistingTilesPos())
                    {
                        var tuple2 = new Vector2Int(pos3.x, pos3.y);
                        // A position covered by several blocks or layers is kept once, so each
                        // edge cell gets at most one mark.
                        if (!markedTilePositionStaging.Contains(tuple2))
                        {
                            markedTilePositionStaging.Add(tuple2);
                        }
                    }
                }
            }
        } 
        else
        {
            foreach (BlockPropertiesLevels BPL in BPLs)
            {
                if (IsToggledOn(BPL))
                {
                    foreach (Vector3Int pos3 in BPL.GetExistingTilesPos())
                    {
                        var tuple2 = new Vector2Int(pos3.x, pos3.y);
                        if (!markedTilePositionStaging.Contains(tuple2))
                        {
                            markedTilePositionStaging.Add(tuple2);
                        }
                    }
                }
            }
        }

        // add boundary tiles
        markedTilePositions.Clear();
        foreach (Vector2Int tilePos in markedTilePositionStaging)
        {
            // The four checks are independent, so a corner tile such as (-10,-10) marks two cells,
            // (-11,-10) and (-10,-11), one on each side.
            if (tilePos.x == tileMinX)
            {
                markedTilePositions.Add(new Vector2Int(tilePos.x - 1, tilePos.y));
            }
            if (tilePos.x == tileMaxX)
            {
                markedTilePositions.Add(new Vector2Int(tilePos.x + 1, tilePos.y));
            }
            if (tilePos.y == tileMinY)
            {
                markedTilePositions.Add(new Vector2Int(tilePos.x, tilePos.y - 1));
            }
            if (tilePos.y == tileMaxY)
            {
                markedTilePositions.Add(new Vector2Int(tilePos.x, tilePos.y + 1));
            }
        }
        // If no active block touches any edge, nothing is marked, every outside cell becomes a
        // hint and four full-length glows of 20 cells result.
        CreateBoundaryHintsObjects(markedTilePositions, 11);
    }

    /// <summary>
    /// A SwitchState decides on its own when present; otherwise a GravitySwitchState's state
    /// decides, and a block with neither counts as on.
    /// </summary>
    private bool IsToggledOn(BlockProperties BP)
    {
        var SS = BP.transform.GetComponent<SwitchState>();
        var GSS = BP.transform.GetComponent<GravitySwitchState>();
        if (SS != null)
        {
            return SS.state;
        }
        return GSS == null || GSS.state;
    }

    private bool IsToggledOn(BlockPropertiesLevels BPL)
    {
        var SS = BPL.transform.GetComponent<SwitchState>();
        var GSS = BPL.transform.GetComponent<GravitySwitchState>();
        if (SS != null)
        {
            return SS.state;
        }
        return GSS == null || GSS.state;
    }

    private void CreateBoundaryHintsObjects(List<Vector2Int> tilePositions, int layerToAssign)
    {
        // Sorting by x, then y, leaves each edge list in ascending order along its side; the
        // run-linking below depends on that order.
        tilePositions.Sort((a, b) => {
            if (a.x == b.x)
            {
                return a.y.CompareTo(b.y);
            }
            return a.x.CompareTo(b.x);
        });

        List<Vector2Int> markedMinXTilePositions = new List<Vector2Int>();
        List<Vector2Int> markedMaxXTilePositions = new List<Vector2Int>();
        List<Vector2Int> markedMinYTilePositions = new List<Vector2Int>();
        List<Vector2Int> markedMaxYTilePositions = new List<Vector2Int>();
        // separate out the boundary tiles
        foreach (Vector2Int tilePos in tilePositions)
        {
            // The else-if chain files each cell under exactly one side; a marked cell always has
            // only one coordinate outside the area.
            if (tilePos.x == tileMinX - 1)
            {
                markedMinXTilePositions.Add(tilePos);
            } else if (tilePos.x == tileMaxX + 1)
            {
                markedMaxXTilePositions.Add(tilePos);
            } else if (tilePos.y == tileMinY - 1)
            {
                markedMinYTilePositions.Add(tilePos);
            } else if (tilePos.y == tileMaxY + 1)
            {
                markedMaxYTilePositions.Add(tilePos);
            }
        }

        // Except keeps the order of the full list, which is already ascending, so the gap lists
        // stay sorted. Example: with marks at y = -10 and -9 on the left, the gaps are y = -8..9.
        List<Vector2Int> hintMinXTilePositions = allMinXTilePositions.Except(markedMinXTilePositions).ToList();
        List<Vector2Int> hintMaxXTilePositions = allMaxXTilePositions.Except(markedMaxXTilePositions).ToList();
        List<Vector2Int> hintMinYTilePositions = allMinYTilePositions.Except(markedMinYTilePositions).ToList();
        List<Vector2Int> hintMaxYTilePositions = allMaxYTilePositions.Except(markedMaxYTilePositions).ToList();

        LinkYAxis(markedMinXTilePositions);
        LinkYAxis(markedMaxXTilePositions);
        LinkXAxis(markedMinYTilePositions);
        LinkXAxis(markedMaxYTilePositions);
        if (generateGapGlows)
        {
            oppositeMinXBoxes = LinkYAxis(hintMinXTilePositions);
            oppositeMaxXBoxes = LinkYAxis(hintMaxXTilePositions);
            oppositeMinYBoxes = LinkXAxis(hintMinYTilePositions);
            oppositeMaxYBoxes = LinkXAxis(hintMaxYTilePositions);
        }

        if (generateGapGlows)
        {
            // The rotation codes are quarter turns: left edge 3 (270°), right edge 1 (90°), bottom
            // 0, top 2 (180°).
            CombinedGlowHintGameObjects.AddRange(CreateGlowHints(oppositeMinXBoxes, 3));
            CombinedGlowHintGameObjects.AddRange(CreateGlowHints(oppositeMaxXBoxes, 1));
            CombinedGlowHintGameObjects.AddRange(CreateGlowHints(oppositeMinYBoxes, 0));
            CombinedGlowHintGameObjects.AddRange(CreateGlowHints(oppositeMaxYBoxes, 2));
        }
    }

    /// <summary>
    /// Splits an ascending list into runs of consecutive y; any jump starts a new run. Example: y =
    /// -10, -9, -5 gives [[-10,-9],[-5]]. Empty input gives an empty list.
    /// </summary>
    private List<List<Vector2Int>> LinkYAxis(List<Vector2Int> tilePositions)
    {
        var linkedYAxis = new List<List<Vector2Int>>();
        foreach (Vector2Int pos in tilePositions)
        {
            if (linkedYAxis.Count == 0 || linkedYAxis[^1][^1].y + 1 != pos.y)
            {
                linkedYAxis.Add(new List<Vector2Int> { pos });
            } else
            {
                linkedYAxis[^1].Add(pos);
            }
        }
        return linkedYAxis;
    }

    /// <summary>
    /// Same as LinkYAxis, but it links along x for the bottom and top rows.
    /// </summary>
    private List<List<Vector2Int>> LinkXAxis(List<Vector2Int> tilePositions)
    {
        var linkedXAxis = new List<List<Vector2Int>>();
        foreach (Vector2Int pos in tilePositions)
        {
            if (linkedXAxis.Count == 0 || linkedXAxis[^1][^1].x + 1 != pos.x)
            {
                linkedXAxis.Add(new List<Vector2Int> { pos });
            } else
            {
                linkedXAxis[^1].Add(pos);
            }
        }
        return linkedXAxis;
    }

    /// <summary>
    /// Spawns one hint per run and gives it the matching camera script before its Start runs.
    /// </summary>
    private List<GameObject> CreateGlowHints(List<List<Vector2Int>> boxes, int rotation)
    {
        var glowHintBoxes = new List<GameObject>();
        foreach (List<Vector2Int> box in boxes)
        {
            var glowHint = Instantiate(GlowHintPrefab);
            if (!isLevelMap)
            {
                glowHint.GetComponent<BoundaryHint>().AssignGnomonicCameraScript(gnomonicCameraScript);
            } else
            {
                glowHint.GetComponent<BoundaryHint>().AssignGnomonicCameraScriptLevelMap(gnomonicCameraScriptLevelMap);
            }
            
            glowHint.transform.SetParent(transform);
            // The midpoint of the run's end cells plus half a cell centres the glow. Example: a
            // run from (-11,-10) to (-11,-6) is placed at (-10.5,-7.5).
            glowHint.transform.localPosition = new Vector3((box[0].x + box[^1].x) / 2f, (box[0].y + box[^1].y) / 2f, 0) + new Vector3(0.5f, 0.5f, 0);
            // Stretches the prefab along its local x to cover the whole run; the rotation then
            // lines that axis up with the edge.
            glowHint.transform.localScale = new Vector3(box.Count, 1, 1);
            glowHint.transform.localRotation = Quaternion.AngleAxis(90 * rotation, Vector3.forward);
            glowHintBoxes.Add(glowHint);
        }
        return glowHintBoxes;
    }

    public void RecreateBoundaryHints()
    {
        // The list only grows in CreateGlowHints, so it must be emptied here or destroyed objects
        // would stay in it.
        foreach (var glowHintGO in CombinedGlowHintGameObjects)
        {
            Destroy(glowHintGO);
        }
        CombinedGlowHintGameObjects.Clear();
        CreateBoundaryHints();
    }

    private void Update()
    {
        
    }
}
