/*
 * Rocks this sprite back and forth in time with the fire guitar song, rotating up to 15° either
 * way and shifting its position with the tilt.
 */
using UnityEngine;

public class Guitar : MonoBehaviour
{
    private const float rotationAngle = 15f;
    private Vector3 initialLocalPos;
    private SpriteRenderer spriteRenderer;

    private float startTime;
    private float songDuration;
    const int totalRocks = 48;
    public int state = 0;

    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        initialLocalPos = transform.localPosition;
        songDuration = Singleton<AudioManager>.Instance.GetFireGuitarSongDuration();
    }

    public void StartRocking()
    {
        startTime = Time.time; // Record start time
    }

    void Update()
    {
        // A zero or negative song duration leaves the guitar still. Before StartRocking is called,
        // startTime is 0, so the motion is timed from Time.time zero.
        if (songDuration <= 0) return;

        // Compute sine wave motion
        float rotationZ = Mathf.Cos((Time.time - startTime) / songDuration * totalRocks * Mathf.PI) * rotationAngle;
        // The cosine phase covers 48π per song duration, giving 24 full cycles. For example, a 96
        // s song gives one cycle every 4 s.
        transform.localRotation = Quaternion.Euler(0, 0, rotationZ);

        float spriteHeight = spriteRenderer.bounds.size.y;
        float spriteWidth = spriteRenderer.bounds.size.x;

        float horizontalOffset = -Mathf.Sin(rotationZ * Mathf.Deg2Rad) * (spriteWidth / 2);
        float verticalOffset = -Mathf.Sin(rotationZ * Mathf.Deg2Rad) * (spriteHeight / 2);

        transform.localPosition = initialLocalPos + new Vector3(horizontalOffset * 8, verticalOffset* 6, 0);
    }
}
