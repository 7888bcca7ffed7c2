/*
 * Passes the hug-finished signal on to reunionTrigger, and does nothing when none is assigned.
 */
using UnityEngine;

public class HugAnimationFinished : MonoBehaviour
{
    public ReunionTrigger reunionTrigger;
    public void OnHugAnimationFinished(){
        if (reunionTrigger != null){
            reunionTrigger.HugAnimationFinished();
        }
    }

}
