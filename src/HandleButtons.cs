/*
 * Turns on the memory and text-log buttons whose indices StoryEvents.current lists as shown or
 * gathered, sets whether they can be clicked, and re-enables memory buttons other than the one
 * recorded as current. HandlePanels calls the activate methods when it opens a tab and later reads
 * buttonIndiciesToShow, so that field holds whichever index list was loaded last.
 */
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;

public class HandleButtons : MonoBehaviour
{
    [SerializeField] public GameObject[] allMemoryButtons;
    [SerializeField] private Button[] memoryButtonRefs;
    public Button currentMemoryButton;
    [SerializeField] public GameObject[] allTextButtons;

    /// <summary>
    /// Holds the list taken from StoryEvents.current by the most recent activate call, whether
    /// memory or text.
    /// </summary>
    public List<int> buttonIndiciesToShow;

    [SerializeField] private GameObject textsPanel;
    [SerializeField] private GameObject memoryPanel;

    void OnEnable()
    {
    }

    public void activateMemoryButtons(bool toggleOn)
    {
        if(StoryEvents.current != null)
        {
            buttonIndiciesToShow = StoryEvents.current.shownComics;
            for (int i = 0; i < buttonIndiciesToShow.Count; i++)
            {
                // Each listed index must lie within the array; buttons are switched on here but
                // never off, so toggleOn false leaves them visible but not clickable.
                if (allMemoryButtons[buttonIndiciesToShow[i]].activeInHierarchy == false)
                {
                    allMemoryButtons[buttonIndiciesToShow[i]].SetActive(true);
                }
                allMemoryButtons[buttonIndiciesToShow[i]].GetComponent<Button>().interactable = toggleOn;
            }
        }

    }

    public void activateTextButtons(bool toggleOn)
    {
        if(StoryEvents.current != null)
        {
            buttonIndiciesToShow = StoryEvents.current.textsGathered;
            for (int i = 0; i < buttonIndiciesToShow.Count; i++)
            {
                if (allTextButtons[buttonIndiciesToShow[i]].activeInHierarchy == false)
                {
                    allTextButtons[buttonIndiciesToShow[i]].SetActive(true);
                }
                allTextButtons[buttonIndiciesToShow[i]].GetComponent<Button>().interactable = toggleOn;
            }
        }
    }

    public void assignCurrentButton(Button button){
        currentMemoryButton = button;
    }

    public void SetButtonsInteractable(){
        
        // With currentMemoryButton null, every referenced button becomes interactable.
        foreach (Button buttonRef in memoryButtonRefs)
        {
            if(buttonRef != currentMemoryButton){
                buttonRef.interactable = true;
            }
        }
    }

}
