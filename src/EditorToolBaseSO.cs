/*
 * Editor asset describing one level-editor tool: its type, category, target layer, preview tile
 * and display text. ToolButtonHandler passes it to the building manager when its button is
 * pressed.
 */
using UnityEngine.Tilemaps;
using UnityEngine;


[CreateAssetMenu(fileName = "EditorTool", menuName = "EditorTools/Create Editor Tool")]
public class EditorToolBaseSO : ScriptableObject
{
    [SerializeField] private ToolType toolType;
    [SerializeField] private ToolCategory toolCategory;
    [SerializeField] private TileLayer toolLayer;

    [SerializeField] TileBase previewTile;

    [SerializeField] string toolName;
    [SerializeField] string toolDescription;


    BuildingManager buildingManager;





    public ToolType ToolType => toolType;
    public ToolCategory ToolCategory => toolCategory;
    public TileBase PreviewTile => previewTile;

    public TileLayer ToolLayer => toolLayer;

    /// <summary>
    /// A ScriptableObject gets Awake when the asset is loaded or created, not once per scene.
    /// </summary>
    void Awake()
    {
        buildingManager = Singleton<BuildingManager>.Instance;

    }

    public void Use() { }


}
