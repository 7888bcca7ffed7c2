using UnityEngine.EventSystems;
using UnityEngine;

using static SteamWorksObjectScript;

/// <summary>
/// Trigger volume that shows, pauses or resumes hints when the player enters, stays inside or
/// leaves.
/// </summary>
public class ActivateHintsOnCollision : MonoBehaviour
    {
        [SerializeField] private bool triggerOhWell;
        // Need this to find the correct Hint object
        [SerializeField] private string HintObjectName;
        // This is for whether or not to disable the singular/or plural
        [SerializeField] private bool ActivateAllHints;
        // This is used to determine if should create a "Suppress" effect which can be done by having two of them (each one starting with false/true)
        [SerializeField] private bool DoesSuppressHint;
        // This is from the hint manager, used for DoesSuppress = false hints
        [SerializeField] private CustomHintScript[] AllFoundHints;
        // This is used for DoesSuppress = true hints
        private CustomHintScript Hint;
        //When set to true, will activate regardless of whether the player objects, ignoring colliders entirely and not recognizing the difference between a suppression and activation
        [SerializeField] private bool activateImmediatelyInstead;
        //The hint object in the scene must carry the name given in HintObjectName, which this class uses to find the hint.
        private void Start()
        {
            // Without a matching object, Hint stays null and single-hint activation does nothing.
            if(GameObject.Find(HintObjectName))
            {
                Hint = GameObject.Find(HintObjectName).GetComponent<CustomHintScript>();
            }
            if(activateImmediatelyInstead){ ActivateThisScript(); }
        }
        private void OnTriggerEnter(Collider col)
        {
            // The achievement also needs this exact hint name, not just the flag.
            if (triggerOhWell && col.gameObject.CompareTag("Player") && HintObjectName == "TMP_NewHints Reset")
            {
                Singleton<SteamWorksObjectScript>.Instance?.SetAchievement("OH_WELL");
            }
            if (!activateImmediatelyInstead){ if (col.CompareTag("Player") && DoesSuppressHint == false) { ActivateThisScript(); } }
        }
        private void OnTriggerStay(Collider other)
        {
            // Runs every physics step while the player is inside, so the hint stays paused until
            // OnTriggerExit resumes it.
            if (!activateImmediatelyInstead){ if (other.CompareTag("Player") && DoesSuppressHint == true && Hint != null) { Hint.PauseHint(); } }
        }
        private void OnTriggerExit(Collider other)
        {
            if (!activateImmediatelyInstead){ if (other.CompareTag("Player") && DoesSuppressHint == true && Hint != null) { Hint.ResumeHint(); }}
        }

        // This will activate based on if it is a singular or, all would leave as a plural so CAREFUL
        public void ActivateThisScript()
        {
            if (ActivateAllHints)
            {
                // Searches the scene for hints instead of using the serialized array, and finds
                // only active objects.
                AllFoundHints = FindObjectsByType<CustomHintScript>(FindObjectsSortMode.None); // This is to turn back on all the hints. Usually called when testing
                foreach(var hintObjects in AllFoundHints) // This will activate the hints, but only do the functionality of gets the componet of CustomHintScript (this includes all checks). CAREFUL
                {
                    hintObjects.ActivateHint();
                }
            }else{ if (Hint != null) { Hint.ActivateHint(); } }
            // Turns the trigger off after its first use, so it fires only once.
            gameObject.SetActive(false);
        }
        // This method is to flip the condition. so no need to make another object. pretty easy
        public void SwitchModes(bool DoesActivateAtSameTime)
        {
            // Flips between suppressing and activating.
            DoesSuppressHint = !DoesSuppressHint;
            if (DoesActivateAtSameTime) { ActivateThisScript(); }
        }
    }
