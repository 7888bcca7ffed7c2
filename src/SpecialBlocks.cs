/*
 * Base for tilemap block types. It caches the plane manager in Awake and the tilemap and block
 * properties in Start. It gathers child colliders on request, and subclasses override
 * InitializeState and RefreshState to apply their state to them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

public class SpecialBlocks : MonoBehaviour
{
    protected PlaneManager planeManager;
    protected Tilemap tilemap;
    protected List<Collider> colliders;
    protected BlockProperties blockProperties;

    private void Awake()
    {
        planeManager = FindObjectOfType<PlaneManager>();
    }

    protected virtual void Start()
    {
        tilemap = GetComponent<Tilemap>();
        blockProperties = GetComponent<BlockProperties>();
    }

    
    /// <summary>
    /// The colliders list stays null until this runs, and the collider list is fixed at this
    /// moment.
    /// </summary>
    public void InitializeColliders()
    {
        colliders = GetComponentsInChildren<Collider>().ToList();
        InitializeState();
    }

    public virtual void InitializeState()
    {
    }

    public virtual void RefreshState()
    {
    }

    protected virtual void Update()
    {
    }
}
