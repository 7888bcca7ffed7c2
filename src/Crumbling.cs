/*
 * Every 22–28 s, plays a random crumble sound and spawns a short burst of FallingBlocks children,
 * each at a random x kept apart from the previous one. Calling Crumble directly restarts both the
 * burst and the timer.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;

public class Crumbling : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private List<AudioClip> crumbleClips;

    [SerializeField] private GameObject fallingBlockPrefab;
    [SerializeField] private List<Sprite> fallingBlocksSprites;
    private const float fallingDuration = 0.8f;

    /// <summary>
    /// With these starting values, Update's test first passes once Time.time exceeds 1000 s, so
    /// earlier crumbles come only from outside calls to Crumble.
    /// </summary>
    private float lastCrumbleTime = 999;
    private float randomNextCrumbleTime = 1;


    private float lastXPos = -999;

    Coroutine crumbleCoroutine = null;

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if(Time.time - lastCrumbleTime > randomNextCrumbleTime)
        {
            Crumble();
        }
    }

    public void Crumble(bool sound = true)
    {
        if (sound)
        {
            audioSource.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume() * 0.7f;
            // The integer Range returns 0–3, so crumbleClips needs at least four clips.
            audioSource.clip = crumbleClips[Random.Range(0, 4)];
            audioSource.Play();
        }

        lastCrumbleTime = Time.time;
        randomNextCrumbleTime = Random.Range(22, 28f);

        if(crumbleCoroutine != null)
        {
            StopCoroutine(crumbleCoroutine);
        }

        crumbleCoroutine = StartCoroutine(StartFalling());
    }

    IEnumerator StartFalling()
    {
        float t = 0;

        // t grows by 0.05 per block up to 0.8, giving about 16 blocks, one every 0.05 s. The inner
        // loop rerolls x in −1200..1199 until it is at least 200 from the last block's x.
        while (t < fallingDuration)
        {
            t += 0.05f;

            GameObject fallingBlock = Instantiate(fallingBlockPrefab, transform);

            float xPos;
            do
            {
                xPos = Random.Range(-1200, 1200);
            } while (Mathf.Abs(xPos - lastXPos) < 200);

            lastXPos = xPos;

            fallingBlock.GetComponent<FallingBlocks>().InitializePosAndSprite(xPos, fallingBlocksSprites);

            yield return new WaitForSeconds(0.05f);
        }
    }
}
