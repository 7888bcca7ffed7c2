using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class StoryMenuComicTrigger : MonoBehaviour
{
    [SerializeField] private GameObject currentComicObject; 
    
    public Canvas thisCanvas;
    private StoryComicDisplay newComic;
    

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    
    
    /// <summary>
    /// Replaces any comic already on screen with the strip at buttonIndex from
    /// StoryEvents.comicStrips.
    /// </summary>
    public void GetStoryComicToShow(int buttonIndex)
    {
        if (currentComicObject != null){
            Destroy(currentComicObject);
        }
        // Any exception, such as an index past the end of comicStrips or a missing StoryComicDisplay, is
        // only logged, and the failed comic may stay alive.
        try
        {
            currentComicObject = Instantiate(StoryEvents.current.comicStrips[buttonIndex], thisCanvas.transform);
           
            currentComicObject.transform.SetParent(thisCanvas.gameObject.transform);
            currentComicObject.transform.localPosition = new Vector2(0, 0);
     
            newComic = currentComicObject.GetComponent<StoryComicDisplay>();
            newComic.isStoryMenu = true;
            // Records the button that opened the comic so StoryComicDisplay knows which button it came
            // from.
            newComic.storyMenuButton = EventSystem.current.currentSelectedGameObject;

        }catch (System.Exception){
            Debug.Log("No Comic Strip for this button, should this be active?");
        }

        
    }

}
