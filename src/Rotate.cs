/*
 * Spins this object's RectTransform about its z axis at 540 degrees per second.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    RectTransform RT;

    private void Awake()
    {
        RT = GetComponent<RectTransform>();
    }

    void Update()
    {
        RT.Rotate(0, 0, 540 * Time.deltaTime);
    }
}
