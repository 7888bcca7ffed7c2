using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Reloads the active scene once every character of ResetSequence has been held in order.
/// </summary>
public class ResetToMain : MonoBehaviour
{
    [SerializeField] string ResetSequence;
    char[] ResetAsArray;
    int SequenceCount;

    void Start()
    {
        SequenceCount = 0;
        // Each character is cast straight to a KeyCode, so only characters whose code matches a
        // KeyCode value work, such as lowercase letters and digits.
        ResetAsArray = ResetSequence.ToCharArray();
    }

    void Update()
    {
        //if the buttons from the array are being pressed
        if (Input.GetKey((KeyCode)ResetAsArray[SequenceCount]))
        {
            // Advances once per frame while the key is held, so holding one key can step through
            // repeated characters in the sequence.
            SequenceCount++;
        }
        //if not, and if anything is pressed, reset sequence counter
        else if (!Input.GetKey((KeyCode)ResetAsArray[SequenceCount]) & Input.inputString != "")
        {
            // Any typed character that is not the expected key restarts the sequence; frames with
            // nothing typed keep the progress.
            SequenceCount = 0;
        }

        //when final button is pressed
        if (SequenceCount == ResetAsArray.Length)
        {
            // Reloading the scene destroys this object, so the counter never indexes past the
            // array.
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
    }
}
