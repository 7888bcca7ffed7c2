/*
 * Spawns a grill prefab at the centre of each painted cell of this tilemap on Start. Each frame it
 * scales the attached AudioSource by the global sound-effects multiplier.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class GrillTileScript : SpecialBlocks
{
    public GameObject GrillPrefab;
    public TileBase GrillTile;
    private AudioSource audioSource;
    private float grillVolume;
    // Start is called before the first frame update
    void Start()
    {
        base.Start();

        audioSource = GetComponent<AudioSource>();
        // The starting volume is kept as the base so per-frame scaling does not compound; for
        // example, 0.5 with a multiplier of 0.4 plays at 0.2.
        grillVolume = audioSource.volume;
        
        for (int x = tilemap.cellBounds.min.x; x < tilemap.cellBounds.max.x; x++){
            for (int y = tilemap.cellBounds.min.y; y < tilemap.cellBounds.max.y; y++){
                Vector3Int localPlace = new Vector3Int(x, y, 0);
                if (tilemap.GetTile(localPlace) != null){
                    GameObject tempgrill = Instantiate(GrillPrefab, tilemap.GetCellCenterWorld(localPlace), Quaternion.identity, transform);
                    tempgrill.transform.localRotation = Quaternion.identity;
                }
            }
        }        
    }

    // Update is called once per frame
    void Update(){
        base.Update();
        audioSource.volume = grillVolume * Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
    }
}
