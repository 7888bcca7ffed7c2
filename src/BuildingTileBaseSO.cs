/*
 * Editor asset describing one placeable item, either a tile on a given tile layer or a separate
 * GameObject. It also holds flags for exclusive and start-plane-only placement and the type used
 * when saving. Values are set in the inspector and exposed read-only.
 */
using UnityEngine;
using UnityEngine.Tilemaps;


[CreateAssetMenu(fileName = "Buildable", menuName = "BuildingTiles/Create Buildable")]
public class BuildingTileBaseSO : ScriptableObject
{
    [SerializeField] private TileLayer tileLayer;

    [SerializeField] private TileBase tileBase;
    [SerializeField] private PlaceType placeType;

    [SerializeField] private GameObject nonTileObject;
    [SerializeField] private bool isNonTileObject;

    [SerializeField] private bool isExclusiveObject;
    [SerializeField] private bool isStartPlaneOnly;

    [SerializeField] private SavedTileType savedTileType;

    /// <summary>
    /// TileCategoryHandler keys both of its lookup dictionaries on this value.
    /// </summary>
    public TileBase TileBase => tileBase;
    public TileLayer TileLayer => tileLayer;
    public PlaceType PlaceType => placeType;

    public GameObject NonTileObject => nonTileObject;

    public bool IsNonTileObject => isNonTileObject;

    public SavedTileType SavedTileType => savedTileType;
    public bool IsExclusiveObject => isExclusiveObject;
    public bool IsStartPlaneOnly => isStartPlaneOnly;
}
