/*
 * When something enters its trigger, this object moves toward screenCentre at translateSpeed units
 * per second. Once the shard sprite sits there, the sprite is destroyed and replaced by 200
 * cosmetic shards and one comic prefab, all parented to this object.
 */
using PixelCrushers;
using UnityEngine;

public class MemoryShards : MonoBehaviour
{
    public GameObject shardSprite;
    public GameObject cosmeticShardsToSpawn;
    public GameObject comicPrefab, levelCamera;
    public Vector3 screenCentre;
    private bool movingShard;
    public float translateSpeed;
    public StoryComics storyComics;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(movingShard)
        {
            // The stop is decided by shardSprite's position, using Unity's approximate Vector3
            // equality, while MoveTowards moves this object's own transform.
            if(shardSprite.transform.position - screenCentre == Vector3.zero)
            {
                movingShard = false;
                activateCosmeticShards();
                return;
            }
            float step = translateSpeed * Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, screenCentre, step);
        }
        
    }

    private void getScreenCentre()
    {
        // This is a fixed world point, (0, 0, 0.5), and is not taken from any camera.
        screenCentre = new Vector3(0, 0, 0.5f);
        
    }

    void OnTriggerEnter(Collider other)
    {
        getScreenCentre();
        // Once the shard has burst its sprite is gone and a later touch starts nothing.
        movingShard = shardSprite != null;
    }

    private void activateCosmeticShards()
    {
        Destroy(shardSprite);
        for (int i = 0; i < 200; i++)
        {
            spawnShard();
        }
        spawnComicStrips();
    }

    private void spawnShard()
    {
        Instantiate(cosmeticShardsToSpawn, gameObject.transform);
    }
    private void spawnComicStrips()
    {
        Instantiate(comicPrefab, gameObject.transform);
    }




}
