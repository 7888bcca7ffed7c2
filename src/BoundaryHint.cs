/*
 * Shows a glow sprite on the first child that pulses in colour and height, visible only while the
 * assigned camera script's mode flag is false. On the level map it is also hidden unless the
 * player's closest grid is this hint's grandparent. A creator must call one of the Assign methods
 * before Start, because UpdateSRState reads the assigned camera script on the first frame and
 * every frame after.
 */
using UnityEngine;

public class BoundaryHint : MonoBehaviour
{
    private Transform childTransform;
    private SpriteRenderer glowSR;
    private GnomonicCameraScript gnomonicCameraScript;
    private GnomonicCameraScriptLevelMap gnomonicCameraScriptLevelMap;
    private bool isLevelMap;
    private PlayerLevelMap plm;

    void Start()
    {
        childTransform = transform.GetChild(0);
        glowSR = childTransform.GetComponent<SpriteRenderer>();
        if (isLevelMap)
        {
            plm = FindObjectOfType<PlayerLevelMap>();
        }
        UpdateSRState();
    }

    private void UpdateSRState()
    {
        if (!isLevelMap)
        {
            if (glowSR.enabled == gnomonicCameraScript.gnomonic)
            {
                glowSR.enabled = !gnomonicCameraScript.gnomonic;
            }
        }
        else
        {
            if (glowSR.enabled == gnomonicCameraScriptLevelMap.viewMode3D)
            {
                glowSR.enabled = !gnomonicCameraScriptLevelMap.viewMode3D;
            }
        }
        if (isLevelMap && !PlayerOnLMPlane())
        {
            glowSR.enabled = false;
        }
    }

    void Update()
    {
        // The blue channel is 1 - sin(t)/3, so it swings between 2/3 and 4/3 and equals 1 at t =
        // 0.
        glowSR.color = new Color(1, 1, (Mathf.Cos(Time.time + Mathf.PI / 2) / 3) + 1);
        // Height is 0.5*sin(t)+0.05 clamped to 0.1..0.55: at t = 0 the raw 0.05 is raised to 0.1.
        childTransform.localScale = new Vector3(childTransform.localScale.x, Mathf.Clamp(0.5f * Mathf.Sin(Time.time) + 0.05f, 0.1f, 0.55f), childTransform.localScale.z);
        UpdateSRState();
    }

    private bool PlayerOnLMPlane()
    {
        return transform.parent.parent == plm.closestGrid.transform;
    }

    public void AssignGnomonicCameraScript(GnomonicCameraScript gcs)
    {
        gnomonicCameraScript = gcs;
        isLevelMap = false;
    }

    public void AssignGnomonicCameraScriptLevelMap(GnomonicCameraScriptLevelMap gcslm)
    {
        gnomonicCameraScriptLevelMap = gcslm;
        isLevelMap = true;
    }
}
