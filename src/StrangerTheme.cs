using Unity.VisualScripting;
using UnityEngine;

public class StrangerTheme : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        //ties in to all the DoodlesOne = 29
        Singleton<AudioManager>.Instance.ChangeSong(29, 0, 0, false);
    }
    // Update is called once per frame
    void Update()
    {
       
    }   
}
