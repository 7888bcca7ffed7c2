using UnityEngine;

/// <summary>
/// Holds only empty Unity callbacks; the component has no behaviour.
/// </summary>
public class Act0Camera : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }
}
