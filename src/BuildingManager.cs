using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;

/// <summary>
/// The level editor's hands: a place press paints the current tool's tile on the cell under the
/// pointer, in the editor tilemap of the tool's layer, and an erase press clears that cell. Each
/// change is one step in the BuildingHistoryManager.
/// </summary>
public class BuildingManager : Singleton<BuildingManager>
{
    [SerializeField] private GridData gridData;
    [SerializeField] private BuildingHistoryManager historyManager;
    [SerializeField] private Camera editorCamera;

    private InputAction pointerAction;
    private InputAction placeAction;
    private InputAction eraseAction;

    private EditorToolBaseSO currentTool;
    private TileLayer currentLayer = TileLayer.Default;
    private bool erasing = false;

    protected override void Awake()
    {
        base.Awake();

        // The editor's own actions, enabled until DisableActions is called.
        pointerAction = new InputAction("Pointer", InputActionType.Value, "<Mouse>/position");
        placeAction = new InputAction("Place", InputActionType.Button, "<Mouse>/leftButton");
        eraseAction = new InputAction("Erase", InputActionType.Button, "<Mouse>/rightButton");

        // A duplicate is destroyed by the base class and never listens.
        if (Instance == this)
        {
            EnableActions();
        }
    }

    void OnDestroy()
    {
        DisableActions();
    }

    void Update()
    {
        if (placeAction.WasPressedThisFrame())
        {
            if (erasing)
            {
                SetTileUnderPointer(null);
            }
            else if (currentTool != null && currentTool.PreviewTile != null)
            {
                SetTileUnderPointer(currentTool.PreviewTile);
            }
        }

        if (eraseAction.WasPressedThisFrame())
        {
            SetTileUnderPointer(null);
        }
    }

    #region Tools

    /// <summary>
    /// Makes tool the current one; its layer becomes the layer that placing and erasing work on.
    /// Picking a tool means the editor is in use, so the actions are turned on again.
    /// </summary>
    public void ToolSelected(EditorToolBaseSO tool)
    {
        currentTool = tool;
        if (tool != null)
        {
            currentLayer = tool.ToolLayer;
            erasing = tool.ToolType == ToolType.Eraser;
        }
        else
        {
            erasing = false;
        }
        EnableActions();
    }

    /// <summary>
    /// Makes erasing the current tool: a place press then clears the cell on the current layer.
    /// </summary>
    public void EraserSelected()
    {
        erasing = true;
        EnableActions();
    }

    #endregion

    #region Actions

    private void EnableActions()
    {
        pointerAction.Enable();
        placeAction.Enable();
        eraseAction.Enable();
    }

    public void DisableActions()
    {
        // Called by GameManager in every scene but the editor's, possibly before Awake ran on a
        // fresh instance.
        if (pointerAction == null) return;

        pointerAction.Disable();
        placeAction.Disable();
        eraseAction.Disable();
    }

    #endregion

    #region Placing

    /// <summary>
    /// Puts nextTile (null erases) on the cell under the pointer in the current layer's map; a
    /// cell that already holds it is left alone and adds no step.
    /// </summary>
    private void SetTileUnderPointer(TileBase nextTile)
    {
        Tilemap map = GetLayerMap(currentLayer);
        if (map == null) return;

        Vector3Int cell = GetCellUnderPointer(map);
        TileBase previousTile = map.GetTile(cell);
        if (previousTile == nextTile) return;

        map.SetTile(cell, nextTile);
        AddStep(map, previousTile, nextTile, cell);
    }

    private void AddStep(Tilemap map, TileBase previousTile, TileBase nextTile, Vector3Int cell)
    {
        if (historyManager == null)
        {
            historyManager = FindObjectOfType<BuildingHistoryManager>();
        }
        if (historyManager == null) return;

        historyManager.AddStep(new BuildingHistoryStep(map, new TileBase[] { previousTile }, new TileBase[] { nextTile }, new Vector3Int[] { cell }));
    }

    private Tilemap GetLayerMap(TileLayer layer)
    {
        // This instance outlives scenes, so the editor scene's grid is found when first needed.
        if (gridData == null)
        {
            gridData = FindObjectOfType<GridData>();
        }
        if (gridData == null) return null;

        switch (layer)
        {
            case TileLayer.Background: return gridData.editorBackgroundMap;
            case TileLayer.Decor: return gridData.editorDecorMap;
            default: return gridData.editorMap;
        }
    }

    private Vector3Int GetCellUnderPointer(Tilemap map)
    {
        Camera cam = editorCamera != null ? editorCamera : Camera.main;
        Vector2 screenPosition = pointerAction.ReadValue<Vector2>();

        // The screen point is taken at the tilemap's distance from the camera, which suits both
        // an orthographic and a perspective camera looking along z.
        float distance = Mathf.Abs(map.transform.position.z - cam.transform.position.z);
        Vector3 worldPosition = cam.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, distance));

        Vector3Int cell = map.WorldToCell(worldPosition);
        // Tiles are painted on the map's z = 0 layer.
        cell.z = 0;
        return cell;
    }

    #endregion
}
