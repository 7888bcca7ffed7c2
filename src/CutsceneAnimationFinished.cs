/*
 * Ends a cutscene: it clears the Cutscene, Stranger and Collecting animator flags and gives input
 * back to whichever of Player and PlayerLevelMap sits on the parent, and it also calls the
 * Player's hint.
 */
using UnityEngine;

public class CutsceneAnimationFinished : MonoBehaviour
{
    Player player;
    PlayerLevelMap playerLevelMap;
    Animator animator;

    void Awake()
    {
        animator = GetComponent<Animator>();
        // Either lookup may be null and each is checked below, but without a parent these lines
        // throw.
        player = transform.parent.GetComponent<Player>();
        playerLevelMap = transform.parent.GetComponent<PlayerLevelMap>();
    }

    public void OnCutsceneAnimationFinished()
    {
        animator.SetBool("Cutscene", false);
        animator.SetBool("Stranger", false);
        animator.SetBool("Collecting", false);
        if (player != null)
        {
            player.EnableInputs();
            player.CallHint();
        }
        if (playerLevelMap != null)
        {
            playerLevelMap.EnableInputs();
        }
    }
}
