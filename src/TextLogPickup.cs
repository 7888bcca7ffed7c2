/*
 * Hides itself at start when its index is already in the gathered text-log list, bobs in place,
 * and on player contact records the log, notifies the player component and tells HandlePanels to
 * open that log next.
 */
using UnityEngine;

public class TextLogPickup : MonoBehaviour
{
    [SerializeField] private int textLogIndex;
    private Vector3 startPosition;
    private HandlePanels handlePanels;
    [SerializeField] private bool isInHub;

    private void OnEnable()
    {
    }

    // Start is called before the first frame update
    void Start()
    {
        if (!isInHub)
        {
           try
           {
                foreach (int i in StoryEvents.current.textsGathered)
                {
                    if (i == textLogIndex)
                    {
                        Debug.Log("Text Log" + i + "Collected");
                        DestroyCollectedPickup();
                    }
                }
           }catch (System.NullReferenceException)
           {
                Debug.LogWarning("Some Null References in TextLogs");

           }
        }
    }

    public void DestroyCollectedPickup()
    {
        gameObject.SetActive(false);
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            //tell SE(story events)that the text log has been collected.
            StoryEvents.current.CollectedTextLog(textLogIndex);
            if (!Singleton<GameManager>.Instance.inHub)
            {
                other.GetComponent<Player>().Collect(0);
            }
            else
            {
                other.GetComponent<PlayerLevelMap>().Collect(0);
            }
            DestroyCollectedPickup();
            // Still runs after deactivation, since SetActive(false) does not stop the current
            // method.
            handlePanels.NewestIs(false, textLogIndex);
        }
    }


    void Awake()
    {
        startPosition = transform.localPosition;
        // The true argument lets it find a HandlePanels on an inactive menu.
        handlePanels = FindObjectOfType<HandlePanels>(true);
    }
    void Update()
    {
        // The offset is 0.2 × sin(time) along transform.up, swinging between −0.2 and 0.2 units
        // around the start position about every 6.28 seconds.
        transform.localPosition = startPosition + Mathf.Sin(Time.time) * transform.up * 0.2f;
    }

    public int GetTextID()
    {
        return textLogIndex;
    }

}
