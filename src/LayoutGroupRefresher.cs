using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This Monobehavior refreshes all HorizontalLayoutGroups that are within
/// the GameObject tree or the GameObject itself when itself or its ancestor is activated or deactivated.
/// </summary>
public class LayoutGroupRefresher : MonoBehaviour
{
    /// <summary>
    /// Collected once in Awake, so layout groups added under this object later are not refreshed.
    /// </summary>
    private List<HorizontalLayoutGroup> layoutGroups = new List<HorizontalLayoutGroup>();

    void Awake()
    {
        layoutGroups = GetComponentsInChildren<HorizontalLayoutGroup>().ToList();

    }

    void OnEnable()
    {

        RefreshLayout();
        // Repeated rebuilds over the first tenth of a second pick up sizes that change after
        // enabling, such as text regenerated on the next frames.
        Invoke(nameof(RefreshLayout), 0.01f);
        Invoke(nameof(RefreshLayout), 0.02f);
        Invoke(nameof(RefreshLayout), 0.05f);
        Invoke(nameof(RefreshLayout), 0.1f);
    }



    public void RefreshLayout()
    {
        foreach (var layoutGroup in layoutGroups)
        {
            // Toggling the component marks the group dirty before the forced rebuild.
            layoutGroup.enabled = false;
            layoutGroup.enabled = true;

            LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroup.transform as RectTransform);

        }
    }
}
