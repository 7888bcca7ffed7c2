/*
 * In debug mode, H grants the mushrooms and T the translator through NPCManager, and each acts
 * only the first time, like a normal pickup.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class StoryDebug : MonoBehaviour
{
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.H) && Singleton<GameManager>.Instance.isDebugEnabled)
        {
            NPCManager.current.PlayerGotMushrooms();
        }
        
        if (Input.GetKeyDown(KeyCode.T) && Singleton<GameManager>.Instance.isDebugEnabled)
        {
            NPCManager.current.PlayerGotTranslator();
        }
        

    }
}
