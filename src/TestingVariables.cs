using PixelCrushers.DialogueSystem;
using UnityEngine;

public class TestingVariables : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()  // hides this object once the variable is true
    {
        // Polled every frame while active; once the Lua variable is true the object deactivates
        // itself and stops checking.
        if (DialogueLua.GetVariable("PictureOfPilo").asBool)
        {
            this.gameObject.SetActive(false);
        }
    }
}
