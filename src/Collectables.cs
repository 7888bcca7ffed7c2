/*
 * When the player enters this trigger, turns the pickup to the camera's target rotation, plays its
 * sound, disables the box collider and swaps child 0 for child 2. It then keeps child 2's Animator
 * flagged as triggered, optionally destroying the object after TimeOnScreen seconds.
 */
using UnityEngine;

public class Collectables : MonoBehaviour
{
    [SerializeField] private bool Triggered;

    [Header("OBJECT CONFIG")]
    [SerializeField] private AudioSource SFX;
    [SerializeField] private bool DestroyAfterText;

    [Header("TEXT INFO CONFIG")]
    [SerializeField] private float TimeOnScreen;
    private float TriggeredTime;

    // Update is called once per frame
    void Update()
    {
        if(Triggered)
        {
            if(!transform.GetChild(2).GetComponent<Animator>().GetBool("isTriggered"))
            {
                transform.GetChild(2).GetComponent<Animator>().SetBool("isTriggered", true);
            }
            // Destroys once TimeOnScreen seconds have passed since the trigger. For example,
            // triggered at 10 s with TimeOnScreen 3, the object goes on the first frame after 13
            // s.
            if(Time.time - TimeOnScreen > TriggeredTime && DestroyAfterText)
            {
                Destroy(this.gameObject);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            transform.rotation = GameObject.FindWithTag("MainCamera").GetComponent<GnomonicCameraScript>().GetTargetRotation();
            SFX.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
            SFX.Play();
            GetComponent<BoxCollider>().enabled = false;
            transform.GetChild(0).gameObject.SetActive(false);
            transform.GetChild(2).gameObject.SetActive(true);

            Triggered = true;
            TriggeredTime = Time.time;
        }
    }
}
