/*
 * Shows speedrun times on one or two TextMeshPro timers, with the values supplied by a caller
 * through UpdateDisplayTime. PrepSetClockMode stores the mode, and Update applies it only after
 * TDLoaded is set from outside. Mode 0 hides both timers. Mode 1 shows the section time on the
 * overall timer. Mode 2 shows the total time there and the section time on the sub timer. EndClock
 * turns the text green, fades it out and hides the timers, and clockEnded keeps later SetClockMode
 * calls hiding them.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpeedrunClock : MonoBehaviour {
    bool clockStarted = false;

    [SerializeField] GameObject OverallTimer;
    [SerializeField] GameObject SubTimer;

    [SerializeField] TextMeshProUGUI OverallTimerText1;
    [SerializeField] TextMeshProUGUI OverallTimerText2;
    [SerializeField] TextMeshProUGUI SubTimerText;

    int speedrunClockMode;
    bool allLoaded;
    bool clockEnded;
    public bool TDLoaded;
    bool setClockModeIfTDLoaded;

    // Start is called before the first frame update
    void Start() {
    }

    void DebugMaterialKeywords(TextMeshProUGUI tmp) {
        if (tmp == null) return;

        Material mat = tmp.fontMaterial;


        Debug.Log(tmp.name + " enabled keywords: " + string.Join(", ", mat.enabledKeywords));
    }

    /// <summary>
    /// Works on a copy of the font material, so the keyword and spacing change only this text and
    /// not others that share the material.
    /// </summary>
    void EnableMonospacing(TextMeshProUGUI tmp, float spacing) {
        if (tmp == null) return;

        Material mat = Instantiate(tmp.fontMaterial);

        mat.EnableKeyword("MONOSPACE_ON");
        mat.SetFloat("_MonoSpacing", spacing);

        tmp.fontMaterial = mat; // Use fontMaterial, not sharedMaterial
    }

    // Update is called once per frame
    void Update() {
        // Applying the mode waits for TDLoaded. The flag is cleared so that each PrepSetClockMode
        // call applies the mode once.
        if (setClockModeIfTDLoaded && TDLoaded) {
            setClockModeIfTDLoaded = false;
            SetClockMode();
        }
    }

    /// <summary>
    /// The parameter has the same name as the field, so this. is needed to store it.
    /// </summary>
    public void PrepSetClockMode(int speedrunClockMode) {
        this.speedrunClockMode = speedrunClockMode;
        setClockModeIfTDLoaded = true;
    }

    public void SetClockEnded(bool state) {
        clockEnded = state;
    }

    /// <summary>
    /// Mode 1 shows only the overall timer and mode 2 shows both. Once the clock has ended, both
    /// stay hidden whatever the mode.
    /// </summary>
    public void SetClockMode() {

        if (clockEnded) {
            OverallTimer.SetActive(false);
            SubTimer.SetActive(false);
        } else {
            OverallTimer.SetActive(speedrunClockMode > 0);
            SubTimer.SetActive(speedrunClockMode > 1);
        }
    }

    public void ClockStart() {
        clockStarted = true;
    }

    public void UpdateDisplayTime(float clockTime, float sectionClockTime) {

        // Whole seconds with a separate hours part. For example, 3725.4 gives 1 hour, 2 minutes
        // and 5 seconds, shown as "1:02:05". Under an hour, 75.9 gives "1:15".
        string FormatMinutesSeconds(float t) {
            int hours = (int)(t / 3600);
            int minutes = (int)((t % 3600) / 60);
            int seconds = (int)(t % 60);

            if (hours > 0) {
                return $"{hours}:{minutes:00}:{seconds:00}";
            }
            else {
                return $"{minutes}:{seconds:00}";
            }
        }

        // Keeps only the fractional part, in milliseconds padded to three digits. For example,
        // 75.5 gives 75500 % 1000 = 500, shown as ".500", and a value of 5 milliseconds shows as
        // ".005".
        string FormatOnlyMilliseconds(float t) {
            int milliseconds = (int)((t * 1000) % 1000);

            return $".{milliseconds.ToString("D3")}";
        }

        //we dont pass by reference because in frame 1 we're passing in a class with missing reference due to 2 scripts existing, and in the following frames it's the static data

        if (speedrunClockMode == 1) {
            // Mode 1 puts the section time in the main display and blanks the sub text.
            OverallTimerText1.text = FormatMinutesSeconds(sectionClockTime);
            OverallTimerText2.text = FormatOnlyMilliseconds(sectionClockTime);
            SubTimerText.text = "";

        } else if (speedrunClockMode == 2) {
            // The sub timer shows the section time without milliseconds. Any other mode leaves all
            // text unchanged.
            OverallTimerText1.text = FormatMinutesSeconds(clockTime);
            OverallTimerText2.text = FormatOnlyMilliseconds(clockTime);
            SubTimerText.text = FormatMinutesSeconds(sectionClockTime);
        }
    }

    public void EndClock() {
        // Set before the fade so that a later SetClockMode keeps both timers hidden.
        clockEnded = true;
        OverallTimerText1.color = Color.green;
        OverallTimerText2.color = Color.green;
        SubTimerText.color = Color.green;

        StartCoroutine(FadeOutClock());
    }

    IEnumerator FadeOutClock() {
        // Holds the green time for 5 seconds, then fades alpha from 1 to 0 over 5 seconds while
        // keeping the colour green.
        yield return new WaitForSeconds(5);

        float t = 0;

        while (t < 5) {
            t += Time.deltaTime;

            Color fadingOut = new Color(0, 1, 0, 1 - t / 5.0f);
            OverallTimerText1.color = fadingOut;
            OverallTimerText2.color = fadingOut;
            SubTimerText.color = fadingOut;

            yield return null;
        }

        OverallTimer.SetActive(false);
        SubTimer.SetActive(false);
    }
}
