/*
 * Moves a UI block down with growing speed while fading it out, and destroys it below y −2000.
 * InitializePosAndSprite sets its start x, a random sprite, its speed and its size.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FallingBlocks : MonoBehaviour
{
    [SerializeField] private RectTransform RT;
    [SerializeField] private Image image;
    private float fallingSpeed;
    private float acceleration = 2.5f; // Acceleration per second

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Speed grows per second but is applied per frame, so the drop is in units per frame. At
        // speed 15, the block moves 15 units down each frame.
        fallingSpeed += Time.deltaTime * acceleration;
        RT.anchoredPosition = new Vector2(RT.anchoredPosition.x, RT.anchoredPosition.y - fallingSpeed);

        image.color = new Color(1, 1, 1, image.color.a - Time.deltaTime * 1.5f);

        if (RT.anchoredPosition.y < -2000)
        {
            Destroy(gameObject);
        }
    }

    public void InitializePosAndSprite(float xPos, List<Sprite> fallingBlocksSprites)
    {
        RT.anchoredPosition = new Vector2(xPos, 150);

        image.sprite = fallingBlocksSprites[Random.Range(0, fallingBlocksSprites.Count)];

        fallingSpeed = Random.Range(12f, 18f);
        // Gives a square block 32–48 units wide.
        RT.sizeDelta = Vector2.one * 40 * Random.Range(0.8f, 1.2f);
    }


}
