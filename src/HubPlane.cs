/*
 * Moves a GameObject hierarchy onto replacement layers and remembers each transform's earlier
 * layer, then puts those layers back either at once or after a delay taken from OtherPlanesEffects
 * at Start. SetLayerRecursively records layers before remapping them, and both revert paths write
 * the stored values back and then empty the dictionary. One coroutine handle is shared, so a new
 * set or revert cancels any pending delayed revert.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HubPlane : MonoBehaviour
{
    /// <summary>
    /// Keyed by transform; only the first recorded layer is kept until a revert clears it.
    /// </summary>
    private Dictionary<Transform, int> originalLayers = new Dictionary<Transform, int>();
    private float revertDelay;
    private Coroutine delayedRevertCoroutine;

    // Start is called before the first frame update
    void Start()
    {
        revertDelay = FindObjectOfType<OtherPlanesEffects>()._dissolveTime;
    }

    private void OnEnable()
    {
        GameManager.Instance.inGame = true;
    }

    // Update is called once per frame
    void Update()
    {

    }
    public void SetLayerRecursively(GameObject obj)
    {
        // A pending revert would otherwise fire later, restore layers and clear the dictionary
        // under the new assignment.
        if (delayedRevertCoroutine != null)
        {
            StopCoroutine(delayedRevertCoroutine);
        }
        // Storing must come before SetLayer, or the dictionary would hold the remapped layers
        // instead.
        StoreOriginalLayer(obj.transform);
        SetLayer(obj.transform);
    }

    private void SetLayer(Transform objTransform)
    {
        // Example: layer 3 becomes 18, 17 becomes 22, 5 becomes 19; objects already on 18 or 22
        // keep them, so repeated calls give the same result.
        switch (objTransform.gameObject.layer)    
        {
            case 3: 
            case 18:
            case 21:
                objTransform.gameObject.layer = 18;
                break;
            case 10:
            case 17:
            case 22:
                objTransform.gameObject.layer = 22;
                break;
            default:
                objTransform.gameObject.layer = 19;
                break;
        }

        foreach (Transform child in objTransform)
        {
            if (child.gameObject.name != "BoundaryHintCreator") //Keep the hint visible.
            {
                SetLayer(child);
            }
        }
    }

    private void StoreOriginalLayer(Transform objTransform)
    {
        // If an object on layer 3 is set twice, the second pass sees layer 18 but the stored 3 is
        // kept.
        if (!originalLayers.ContainsKey(objTransform))
        {
            originalLayers[objTransform] = objTransform.gameObject.layer;
        }

        foreach (Transform child in objTransform)
        {
            if (child.gameObject.name != "BoundaryHintCreator") //Keep the hint visible.
            {
                StoreOriginalLayer(child);
            }
        }
    }

    public void RevertLayersImmediate()
    {
        if (delayedRevertCoroutine != null)
        {
            StopCoroutine(delayedRevertCoroutine);
        }
        foreach (var kvp in originalLayers)
        {
            try
            {
                if(kvp.Key.gameObject.layer != 10)  //Don't add these gameObjects back though, as they'll become rbs for some reason.
                {
                    kvp.Key.gameObject.layer = kvp.Value;
                }
            }
            catch
            {
                Debug.LogError("Transform was null for " + kvp.Value);
                Debug.LogError("Script running on " + gameObject.name);
            }
        }
        // Clearing lets the next SetLayerRecursively record fresh layers.
        originalLayers.Clear();
    }

    public void RevertLayersDelayed()
    {
        // Coroutines cannot start on an inactive object, so the revert happens at once instead.
        if (!gameObject.activeInHierarchy)
        {
            RevertLayersImmediate();
            return;
        }
        if (delayedRevertCoroutine != null)
        {
            StopCoroutine(delayedRevertCoroutine);
        }
        delayedRevertCoroutine = StartCoroutine(RevertLayers(revertDelay));
    }

    public IEnumerator RevertLayers(float delay)
    {
        yield return new WaitForSeconds(delay);

        foreach (var kvp in originalLayers)
        {
            // An object destroyed during the delay is skipped, so the others still get their layers back.
            if (kvp.Key != null && kvp.Key.gameObject.layer != 10) //Don't add these gameObjects back though, as they'll become rbs for some reason.
            {
                kvp.Key.gameObject.layer = kvp.Value;
            }
        }
        // Emptying after the restore matches the immediate path.
        originalLayers.Clear();
    }


}
