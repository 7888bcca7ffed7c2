/*
 * Moves the camera each frame to the followed transform's x and y, each clamped to its own min/max
 * range, while the camera keeps its z.
 */
using UnityEngine;
public class CameraFollow : MonoBehaviour
{
    public Transform followTransform;
    public bool followY;
    public float maxX;
    public float minX;
    public float maxY;
    public float minY;
    // Start is called before the first frame update
    void Start()
    {
    }

    private void Update()
    {
        transform.position = new Vector3(Mathf.Clamp(followTransform.position.x,minX, maxX), Mathf.Clamp(followTransform.position.y, minY, maxY), transform.position.z);
    }
}
