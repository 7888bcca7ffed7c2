using System.Reflection;
using UnityEngine;
using UnityEngine.UI;


public class BuildingButtonIntermediary : MonoBehaviour
{
    private Button button;
    public string functionName;

    private void Awake()
    {
        button = GetComponent<Button>();
        BindButton();
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Looks up a public instance method of BuildingManager; it is invoked with no arguments, so
    /// the named method must take none.
    /// </summary>
    private void BindButton()
    {
        // Obtain the method by name
        MethodInfo method = typeof(BuildingManager).GetMethod(functionName, BindingFlags.Instance | BindingFlags.Public);
        if (method == null)
        {
            Debug.LogError("Method " + functionName + " not found on BuildingManager.");
            return; // Exit if the method is not found
        }


        // Instance is read at click time, not when the listener is bound.
        button.onClick.AddListener(() => method.Invoke(BuildingManager.Instance, null));
    }
}
