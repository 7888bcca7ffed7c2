/*
 * Hub exit marker that bobs and spins; on player contact it completes an act, moves the player's
 * level map to another hub with a transition and requests an achievement.
 */
using UnityEngine;

public class HubOrb : MonoBehaviour
{
    private Vector3 originalLocalPosition;
    /// <summary>
    /// Starts at -1, so the first contact always passes the 0.5 s debounce.
    /// </summary>
    private float lastUsed = -1;
    [SerializeField] private int hubIndexToGo;
    [SerializeField] private int hubCompleted;
    private string AchievementAPIName;

    private void Awake()
    {
        // Only acts 1 and 2 map to an achievement name; other values leave it unset.
        switch (hubCompleted)
        {
            case 1:
                AchievementAPIName = "ACT_ONE";
                return;
            case 2:
                AchievementAPIName = "ACT_TWO";
                return;
            default: break;
        }
    }

    void Start()
    {
        originalLocalPosition = transform.localPosition;
    }
    void Update()
    {
        transform.localPosition = originalLocalPosition + transform.up * Mathf.Sin(Time.time) * 0.25f;
        transform.GetChild(0).localRotation *= Quaternion.Euler(30 * Time.deltaTime, 30 * Time.deltaTime, 30 * Time.deltaTime);
    }
    void OnTriggerEnter(Collider other)
    {
        if (Time.time - lastUsed > 0.5f && other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {   
            lastUsed = Time.time;
            NPCManager.current.actComplete(hubCompleted);
            FindObjectOfType<StateManager>().ResetBoolForHubs();
            // PlayerLevelMap is read from the entering collider's own object.
            PlayerLevelMap playerLevelMap = other.GetComponent<PlayerLevelMap>();
            playerLevelMap.currentHubIndex = hubIndexToGo;
            playerLevelMap.ActivateHubWithTransition();
            SteamWorksObjectScript.Instance?.SetAchievement(AchievementAPIName);
        }
    }
}
