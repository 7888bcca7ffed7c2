/*
 * Picks the finale comic from the Dialogue System Lua variable FinalChoiceGoHome when the object
 * starts, sending comic index 6 when it is true and 7 otherwise, and turns the end-scene canvas on
 * when this object is disabled.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class FinaleComicScript : MonoBehaviour
{
    [SerializeField]
    private GameObject endSceneCanvas; //pause end of scene until the comic ends.
    
    void Start()
    {
        if (DialogueLua.GetVariable("FinalChoiceGoHome").asBool == true)
        {
            activateGoHomeComic();
        }
        else
        {
            activateGoOnComic();
        }
    }

    private void activateGoOnComic()
    {
        StoryEvents.current.MemoryShardTrigger(7, null);
    }

    private void activateGoHomeComic()
    {
        StoryEvents.current.MemoryShardTrigger(6, null);
    }

    private void OnDisable()
    {
        endSceneCanvas.SetActive(true);
    }
}
