using TMPro;
using UnityEngine;

/// <summary>
/// The finale's countdown on the level-map canvas: shows the time left and, when it runs out,
/// sends the player back to the level the finale was started from.
/// </summary>
public class FinaleTimer : MonoBehaviour
{
    [SerializeField] private TMP_Text timerText;

    private float timeLeft;
    private bool counting = false;
    private LevelSO initiatorSOLevel;

    void Update()
    {
        if (!counting) return;

        timeLeft -= Time.deltaTime;
        if (timeLeft <= 0f)
        {
            timeLeft = 0f;
            counting = false;
            UpdateText();
            TimeRanOut();
            return;
        }

        UpdateText();
    }

    public void StartCountdown(float countdownTime, LevelSO initiatorSOLevel)
    {
        this.initiatorSOLevel = initiatorSOLevel;
        timeLeft = countdownTime;
        counting = true;
        UpdateText();
    }

    /// <summary>
    /// The finale was reached in time: the countdown stops where it is and stays shown.
    /// </summary>
    public void Complete()
    {
        counting = false;
    }

    /// <summary>
    /// The player left for the lobby: the countdown stops and the timer closes.
    /// </summary>
    public void StopCountdown()
    {
        counting = false;
        gameObject.SetActive(false);
    }

    private void UpdateText()
    {
        // Whole seconds rounded up, so "0:00" shows only when the time is out; for example 65.2 s
        // left gives "1:06".
        int seconds = Mathf.CeilToInt(timeLeft);
        timerText.text = $"{seconds / 60}:{seconds % 60:00}";
    }

    /// <summary>
    /// Loads the initiator level the way the finale orb loads a level, then closes the timer.
    /// </summary>
    private void TimeRanOut()
    {
        LevelManager levelManager = FindObjectOfType<LevelManager>();
        LevelLoader levelLoader = FindObjectOfType<LevelLoader>();
        StateManager stateManager = FindObjectOfType<StateManager>();

        if (initiatorSOLevel != null)
        {
            Singleton<GameManager>.Instance.currentLevelSO = initiatorSOLevel;
        }

        levelManager.SceneFadeOutAndInCoroutine(false);
        levelLoader.NextLevelDelay(0.5f);

        stateManager.ResetBoolForLevel();
        stateManager.UpdateState();
        stateManager.UpdateGravityBlocks();

        Singleton<GameManager>.Instance.inGame = true;

        LevelMapCanvas levelMapCanvas = FindObjectOfType<LevelMapCanvas>();
        levelMapCanvas.CloseFinaleTimer();
    }
}
