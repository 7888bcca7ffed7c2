/*
 * Keeps the hub minimap preview from timing out by stamping its last-input time whenever the
 * pointer enters or leaves this element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MinimapHovered : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private HubMinimap hubMinimap;

    void Awake()
    {
        hubMinimap = FindObjectOfType<HubMinimap>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        hubMinimap?.LastInputted();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hubMinimap?.LastInputted();
    }
}
