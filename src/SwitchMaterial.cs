using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Swaps an Image between two transition materials.
/// </summary>
public class SwitchMaterial : MonoBehaviour
{
    [SerializeField] private Image imageRef;
    [SerializeField] private Material altMaterial;
    [SerializeField] private Material defaultMaterial;



	// Start is called before the first frame update
    void Start()
    {
    }
	// Update is called once per frame
	void Update()
    {

    }

    /// <summary>
    /// When called will switch the image to the alternative transition material
    /// </summary>
    public void SwitchToAltTransitionMaterial()
    {
        //Changed the Unassigned material to the second material.
        imageRef.material = altMaterial;
    }

    /// <summary>
    /// When called will switch the image back to the default material
    /// </summary>
    public void SwitchToDefaultTransitionMaterial()
    {
        //Changed the Unassigned material to the default material. Could have just been done in-editor aswell since it is Assigned instead of Unassigned but this way we have access to refs
        //if it is needed to change them somewhere.
        imageRef.material = defaultMaterial;
    }
}
