/*
 * When a collider carrying an interactable ObjectScript enters, plays the parent's audio at a
 * random pitch and marks the object non-interactable. Any Player or PlayerLevelMap on the
 * collider's parent is made to release it, and then the object is reset.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class GrillScript : MonoBehaviour
{
    private AudioSource audioSource;
    // Start is called before the first frame update
    void Start()
    {
        audioSource = transform.parent.GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnTriggerEnter(Collider coll)
    {
        ObjectScript os = coll.GetComponent<ObjectScript>();

        if(os != null && os.isInteractible) {
            audioSource.pitch = Random.Range(0.7f,1f);
            audioSource.Play();
            os.isInteractible = false;
            Player player = coll.transform.parent.GetComponent<Player>();
            PlayerLevelMap playerLevelmap = coll.transform.parent.GetComponent<PlayerLevelMap>();

            if(player != null) {
                player.Release();
            }

            if(playerLevelmap != null) {
                playerLevelmap.Release();
            }

            os.Reset();
        }
    }
}
