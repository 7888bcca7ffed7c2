using UnityEngine;

public class HubBoundaryGlow : MonoBehaviour
{
    private SpriteRenderer glowSR;

    // Start is called before the first frame update
    void Start()
    {
        glowSR = transform.GetChild(0).GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        // cos(t + π/2) = -sin t, so alpha swings 0..1 while blue swings between 2/3 and 4/3.
        glowSR.color = new Color(1, 1, (Mathf.Cos(Time.time + Mathf.PI / 2f) / 3f) + 1f, -(Mathf.Cos(Time.time + Mathf.PI / 2f) / 2f) + 0.5f);
    }
}
