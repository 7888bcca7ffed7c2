/*
 * Finds every ice tile on this Tilemap, records its cell in IceTilesPos and places an ice-slide
 * trigger over it. Normal levels scan in Awake. Custom levels skip that and hand AwakeFunction to
 * an ordered sequencer through RegisterFunction at functionOrder (10 by default), so the scan runs
 * when that sequencer calls it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class BackgroundTiles : MonoBehaviour, ISequencedFunction
{

    [SerializeField] private bool isCustomLevel;
    [SerializeField] private int functionOrder = 10;

    public Tilemap tilemap;
    [SerializeField] private TileBase iceTileBase;
    [SerializeField] private GameObject iceSlideTriggerPrefab;
    List<Vector3Int> IceTilesPos = new List<Vector3Int>();

    private void Awake()
    {
        if (!isCustomLevel)
        {
            AwakeFunction();
        }
    }

    private void AwakeFunction()
    {
        tilemap = GetComponent<Tilemap>();
        // The max of cellBounds is exclusive and only layer z = 0 is scanned; each call adds
        // positions and triggers again, so scanning twice duplicates both.
        for (int x = tilemap.cellBounds.min.x; x < tilemap.cellBounds.max.x; x++)
        {
            for (int y = tilemap.cellBounds.min.y; y < tilemap.cellBounds.max.y; y++)
            {
                Vector3Int pos = (new Vector3Int(x, y, 0));
                if (tilemap.GetTile(pos) == iceTileBase)
                {
                    IceTilesPos.Add(pos);
                    CreateTriggers(pos);
                }
            }
        }
    }

    public void RegisterFunction(System.Action<OrderedFunction> register)
    {
        register.Invoke(new OrderedFunction(AwakeFunction, functionOrder));
    }

    public float extrusionHeight = 1f;
    private void CreateTriggers(Vector3Int tilePos)
    {
        // The trigger sits at the cell's world centre, nudged 0.05 along this object's forward
        // axis; scale and rotation are set after parenting, so they are relative to the tilemap's
        // transform.
        GameObject mTrigger = Instantiate(iceSlideTriggerPrefab, tilemap.GetCellCenterWorld(tilePos) + transform.forward * .05f, Quaternion.identity);
        mTrigger.transform.SetParent(transform);
        mTrigger.transform.localScale = new Vector3(1f,1f,1f);
        mTrigger.transform.localRotation = Quaternion.identity;
    }

    private class Point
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
