using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using PixelCrushers.DialogueSystem;

public class VextNPCQuestScripts : MonoBehaviour
{

    string conversationOne;
    string conversationTwo;
    string conversationThree;
    string minerChat;

    // Start is called before the first frame update
    void Start()
    {
        
        
    }

    // Update is called once per frame
    void Update()
    {
       
    }



    /// <summary>
    /// Returns the name of the active scene, not the scene this object belongs to.
    /// </summary>
    string LevelName()
    {
        return SceneManager.GetActiveScene().name;
    }



}
