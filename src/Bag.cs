/*
 * Shows a bag sprite chosen by fill level and by whether a pickaxe is in it, and plays a
 * squash-and-stretch bounce whenever any collider enters its trigger. The bounce computes each
 * frame from the scale and position captured in Awake and restores them at the end. PlaySquish
 * stops the running bounce first, so a new touch restarts from the rest pose instead of stacking.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Bag : MonoBehaviour
{
    private SpriteRenderer sr;
    public Sprite bagSprite_P;
    public List<Sprite> bagSpritesWithPickaxe, bagSpritesWithoutPickaxe;
    [Tooltip("0 is empty, 3 is full!")]
    [SerializeField] private int fillAmount;
    [SerializeField] private bool hasPickaxe;

    [Header("Squish")]
    [SerializeField] private float squishDuration = 0.4f;
    [SerializeField] private float squishAmount = 0.13f;
    
    
    private Vector3 originalScale;
    private Vector3 originalLocalPos;
    private void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
        UpdateSprite(hasPickaxe);

        originalScale = transform.localScale;
        originalLocalPos = transform.localPosition;
    }

    /// <summary>
    /// Fill 0 shows bagSprite_P whatever hasP is; fill N picks entry N - 1, so each list needs as
    /// many entries as the highest fill (three for a full bag).
    /// </summary>
    public void UpdateSprite(bool hasP)
    {
        hasPickaxe = hasP;
        if (fillAmount == 0)
        {
            sr.sprite = bagSprite_P;
            return;
        }
        if (hasP)
        {
            sr.sprite = bagSpritesWithPickaxe[fillAmount - 1];
        }
        else
        {
            sr.sprite = bagSpritesWithoutPickaxe[fillAmount - 1];
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        PlaySquish(squishAmount, squishDuration);
    }

    void PlaySquish(float squishAmount, float squishDuration)
    {
        StopAllCoroutines();
        StartCoroutine(SquishRoutine(squishAmount, squishDuration));
    }

    private IEnumerator SquishRoutine(float squishAmount, float squishDuration)
    {
        float totalTime = 0f;
        while (totalTime < squishDuration)
        {
            // Calculate the timíng function e(αx) = 1 + A / (1 + √2) * (1 − √2 * sin(π * (αx + 1/4)))
            float t = totalTime / squishDuration;

            // The height factor starts and ends at 1: at t = 0 the sine is √2/2 and the bracket is
            // 0. It dips to about 0.978 at t = 0.1, peaks at 1 + squishAmount (1.13 by default) at
            // t = 0.5, dips again at t = 0.9 and is back at 1 at t = 1.
            float scaleFactor = 1.0f + (squishAmount * (1.0f - Mathf.Sqrt(2) * Mathf.Sin(Mathf.PI * (2.5f * t + 0.25f))) / (1.0f + Mathf.Sqrt(2)));
            float inverseScaleFactor = 1.0f / scaleFactor;

            // Get target at t.
            float targetHeight = originalScale.y * scaleFactor;
            // Width uses the reciprocal, so width times height stays constant.
            float targetWidth = originalScale.x * inverseScaleFactor;

            transform.localScale = new Vector3(targetWidth, targetHeight, originalScale.z);

            // Get pivot offset.
            float pivotOffset = (targetHeight - originalScale.y) * 2.0f;
            Vector2 localOffset = new Vector2(0.0f, pivotOffset);

            // Transform local offset based on rotation.
            float angle = transform.localRotation.eulerAngles.z * Mathf.Deg2Rad;
            float cosAngle = Mathf.Cos(angle);
            float sinAngle = Mathf.Sin(angle);
            Vector2 rotatedLocalOffset = new Vector2(
                (localOffset.x * cosAngle) - (localOffset.y * sinAngle),
                (localOffset.x * sinAngle) + (localOffset.y * cosAngle)
            );
            transform.localPosition = originalLocalPos + new Vector3(rotatedLocalOffset.x, rotatedLocalOffset.y);

            // Update totalTime and wait.
            totalTime += Time.deltaTime;
            yield return null;
        }

        // Reset.
        transform.localScale = originalScale;
        transform.localPosition = originalLocalPos;
    }

}
