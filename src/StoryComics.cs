using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class StoryComics : MonoBehaviour
{
    public List<Vector3> imagePositions;
    public List<Sprite> comicImages;
    public List<SpriteRenderer> spriteRenderers;
    // Start is called before the first frame update
    void Start()
    {
        // Loops over imagePositions, so spriteRenderers and comicImages must hold at least as many
        // entries or indexing throws.
        for (int i = 0; i < imagePositions.Count; i++)
        {
            spriteRenderers[i].sprite = comicImages[i];
        }
    }
    // Update is called once per frame
    void Update()
    {

    }

    private void spawnAtLocation()
    {

    }
}
