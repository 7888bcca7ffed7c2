using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Expects a Button on the same GameObject; it is fetched once in Awake and used a frame after each
/// selection.
/// </summary>
public class RefreshButtonOnSelect : MonoBehaviour, ISelectHandler
{
    Button button;
    void Awake()
    {
        button = GetComponent<Button>();
    }

    public void OnSelect(BaseEventData eventData)
    {
        // Deferred through a coroutine so the colors are reapplied after the selection frame.
        StartCoroutine(RefreshSelectableVisual());
    }

    IEnumerator RefreshSelectableVisual()
    {
        // skip one frame so UI properly updates its selected visual state
        yield return null;

        // Refresh its visuals (colors, sprite, scale, etc.)
        var colors = button.colors;   // copy current colors
        button.colors = colors;       // reapply to trigger Selectable visual update
    }
}
