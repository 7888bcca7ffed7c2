/*
 * Shows one text log in a scrolling text box. getTextToFill uses the log's English text from
 * stoneAssets as the key into the StoryMenuButtonsAndUI string table and keeps the English when no
 * translation comes back. The layout, scroll position and stone sprite are updated only when the
 * shown text actually changed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

public class FillTextBoxWithLog : MonoBehaviour
{
    [SerializeField] private TMP_Text logText;

    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private RectTransform stoneRectTransform;
    
    [SerializeField] private StoneAssets stoneAssets;
    [SerializeField] private UpdateStone updateStone;

    /// <summary>
    /// False means the text was already shown and nothing was changed.
    /// </summary>
    bool FillTextBox(string text)
    {
        if (logText.text == text) return false;

        logText.text = text;
        return true;
    }

    public void getTextToFill(int logIndex)
    {
        string returnValue = stoneAssets.ancientTextArray[logIndex]; // fallback English text
        var stringDB = LocalizationSettings.StringDatabase;

        string localized = stringDB.GetLocalizedString(
            "StoryMenuButtonsAndUI",
            returnValue
        );

        // If the localized value is still the debug fallback, replace it with the English text
        if (localized.StartsWith("No translation found for ") || string.IsNullOrEmpty(localized))
        {
            localized = returnValue;
        }

        if (FillTextBox(localized))
        {
            // Rebuilding first makes the content size match the new text before the scroll is set
            // to 1, which is the top.
            LayoutRebuilder.ForceRebuildLayoutImmediate(stoneRectTransform);
            scrollRect.verticalNormalizedPosition = 1;
            updateStone.UpdateStoneSprite(logIndex);
        }
    }

}
