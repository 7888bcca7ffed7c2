using UnityEngine;

/// <summary>
/// Both callbacks are empty, so this component currently only marks an object.
/// </summary>
public class LevelEntrance : MonoBehaviour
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
