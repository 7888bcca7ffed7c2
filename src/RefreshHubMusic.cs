using UnityEngine;

public class RefreshHubMusic : MonoBehaviour
{
    /// <summary>
    /// Runs once on scene start so the hub music is refreshed without waiting for other triggers.
    /// </summary>
    void Start()
    {
        //make sure the music is playing
        FindObjectOfType<LevelManager>().RefreshHubMusic(false);
    }

    void Update()
    {

    }
}
