/*
 * Fades an Image's alpha over transitionTime seconds after delayTime, down from 1 to 0.1 for "In"
 * or up from 0.1 to 1 for "Out", once isLerping is true. A transition image starts when the
 * LevelManager reports a special-orb scene transition; other code can start it through the public
 * isLerping flag. Each frame inside the window writes a new alpha and returns, and the clean-up
 * checks run once the window has passed. OnEnable rewinds the timer and sets alpha to 1, so
 * re-enabling replays the fade.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlphaChange : MonoBehaviour
{
    [SerializeField] private Image image;
    [SerializeField] private string inOrOut;
    [SerializeField] private float transitionTime = .3f;
    [SerializeField] private float delayTime;
    private float elapsedTime;
    private float alphaValue;

    [SerializeField] private bool isTransition = true;
    [SerializeField] private LevelManager levelManager;
    public bool isLerping;

    void Update()
    {
        // This is checked every frame, so isLerping is set again on each frame the level manager
        // stays in this state.
        if(levelManager != null && levelManager.sceneTransitioning == true && levelManager.isSpecialOrbRef == true && isTransition == true)
        {
            isLerping = true;
        }
        if(isLerping == true)
        {
            // During the delay the ratio is negative and SmoothStep clamps it to 0, so "In" holds
            // at 1 and "Out" holds at 0.1 until delayTime has passed.
            if (elapsedTime - delayTime < transitionTime)
            {
                float alpha;
                if (inOrOut == "In")
                {
                    alpha = LerpIn();
                }
                else if(inOrOut == "Out")
                {
                    alpha = LerpOut();
                }
                else
                {
                    alpha = 1;
                    Debug.LogError("Invalid InOrOut value");
                }
                elapsedTime += Time.deltaTime;

                // Apply color to sprite
                Color modifiedSpriteColor = image.color;
                modifiedSpriteColor.a = alpha;
                image.color = modifiedSpriteColor; // Update the sprite's color
                return;
            }
            else
            {
                isLerping = false;
            }

            // A transition image left part-faded is snapped to fully transparent white, which also
            // replaces its RGB.
            if(image.color.a > 0f && image.color.a < 0.9f && isTransition == true)
            {
                image.color = new Color(1f, 1f, 1f, 0f);
            }
            if(inOrOut == "In" && elapsedTime >= transitionTime && image.color.a < 1f && isTransition == false)
            {
                Color modifiedSpriteColor = image.color;
                modifiedSpriteColor.a = 1f;
                image.color = modifiedSpriteColor;
            }
        }
    }

    private float LerpIn()
    {
        // Easing twice makes the curve flatter at the ends: with delay 0, transitionTime 0.3 and
        // elapsed 0.075, t is 0.25, one SmoothStep gives 0.156, the second gives about 0.066, and
        // alpha is about 0.94.
        return Mathf.Lerp(1f, 0.1f, Mathf.SmoothStep(0f, 1f, Mathf.SmoothStep(0f, 1f, (elapsedTime - delayTime) / transitionTime)));
    }
    private float LerpOut()
    {
        return Mathf.Lerp(0.1f, 1f, Mathf.SmoothStep(0f, 1f, (elapsedTime - delayTime) / transitionTime));
    }

    private void OnEnable()
    {
        elapsedTime = 0f;
        Color modifiedSpriteColor = image.color;
        modifiedSpriteColor.a = 1;
        image.color = modifiedSpriteColor;
    }

}
