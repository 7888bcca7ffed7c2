/*
 * Moves the camera along an eased path driven by the followed transform, and scrolls parallax
 * layers against the camera's x.
 */
using System.Collections.Generic;
using UnityEngine;
public class CameraFollowFollowTemple : MonoBehaviour
{
    public Transform followTransform;
    public bool followY;
    public float maxX;
    public float minX;
    public float maxY;
    public float minY;
    public float playerMinPosX = -1.02f;
    public float playerMaxPosX = 2.97f;

    public List<Transform> ParallaxTransforms;
    public List<float> ParallaxAmounts;
    private List<float> StartXPositions = new List<float>();
    void Start()
    {
        foreach(Transform t in ParallaxTransforms)
        {
            StartXPositions.Add(t.position.x);
        }
    }

    private void Update()
    {
        // Player x is mapped to 0–1 across playerMinPosX–playerMaxPosX, then SmoothStep clamps and
        // eases it. With the defaults, x = 0.975 gives 0.5, which puts the camera at the midpoint
        // of minX–maxX.
        transform.position = new Vector3(Mathf.Lerp(minX, maxX, Mathf.SmoothStep(0f, 1f, (followTransform.position.x - playerMinPosX) / (playerMaxPosX - playerMinPosX))), Mathf.Clamp(followTransform.position.y, minY, maxY), transform.position.z);
        for(int i = 0; i < ParallaxTransforms.Count; i++)
        {
            // Layer x = start + camX·(1 − amount): amount 0 moves with the camera, and amount 1
            // stays at its start. ParallaxAmounts must match ParallaxTransforms index for index.
            ParallaxTransforms[i].position = new Vector3(StartXPositions[i] + transform.position.x - transform.position.x * ParallaxAmounts[i], ParallaxTransforms[i].position.y, ParallaxTransforms[i].position.z);
        }
    }
}
