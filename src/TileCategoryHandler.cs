/*
 * Maps tiles to their layer and saved type using every buildable asset loaded from Resources in
 * Awake. It also answers exclusivity from an inspector list. Null or unknown tiles fall back to
 * TileLayer.Default and SavedTileType.Blocks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class TileCategoryHandler : MonoBehaviour
{



    public List<TileBase> exclusiveTiles;

    private HashSet<TileBase> exclusiveSet;

    [System.Serializable]
    public class TileCategoryPair
    {
        public TileBase tile;
        public TileCategory category;
    }

    [System.Serializable]
    public class TileTypePair
    {
        public TileBase tile;
        public SavedTileType tileType;
    }

    /// <summary>
    /// Both dictionaries are filled once in Awake; a lookup before Awake finds them empty and
    /// returns the fallbacks.
    /// </summary>
    public Dictionary<TileBase, TileLayer> tileDictionary = new Dictionary<TileBase, TileLayer>();
    public Dictionary<TileBase, SavedTileType> tileTypeDictionary = new Dictionary<TileBase, SavedTileType>();
    List<TileCategoryPair> tileMappings = new List<TileCategoryPair>();
    List<TileTypePair> tileTypes;

    void Awake()
    {
        // Only buildables inside this Resources folder get entries; any others fall back to the
        // defaults.
        BuildingTileBaseSO[] scriptables = Resources.LoadAll<BuildingTileBaseSO>("LevelEditorScriptables/Buildables");

        foreach (var scriptable in scriptables)
        {
            // When two buildables share a TileBase, the first one loaded wins; later duplicates
            // and buildables without a TileBase are ignored silently.
            if (scriptable.TileBase != null && !tileTypeDictionary.ContainsKey(scriptable.TileBase))
            {
                tileTypeDictionary.Add(scriptable.TileBase, scriptable.SavedTileType);
            }
        }

        // Same first-wins rule as above, so both dictionaries take their values from the same
        // buildable for a given tile.
        foreach (var scriptable in scriptables)
        {
            if (scriptable.TileBase != null && !tileDictionary.ContainsKey(scriptable.TileBase))
            {
                tileDictionary.Add(scriptable.TileBase, scriptable.TileLayer);
            }
        }
    }

    public TileLayer GetCategory(TileBase tile)
    {
        if (tile != null && tileDictionary.TryGetValue(tile, out TileLayer cat))
        {
            return cat;
        }
        return TileLayer.Default; // Default fallback
    }

    public SavedTileType GetTileType(TileBase tile)
    {
        if (tile != null && tileTypeDictionary.TryGetValue(tile, out SavedTileType type))
        {
            return type;
        }
        return SavedTileType.Blocks; // Default fallback
    }
    public bool IsExclusive(TileBase tile)
    {
        // Built on the first call, so later edits to exclusiveTiles are not seen.
        if (exclusiveSet == null)
        {
            exclusiveSet = new HashSet<TileBase>(exclusiveTiles);
            Debug.Log("herllo");
        }
        // A null tile is never exclusive.
        return tile != null && exclusiveSet.Contains(tile);
    }
}
