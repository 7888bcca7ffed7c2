using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on the parent of the campsite's fires and counts them as they are lit. Once all fires
/// but one are lit, every fire is marked complete, so lighting the last one completes the
/// campsite; the guitar then rocks to the completing song.
/// </summary>
public class CampsiteManager : MonoBehaviour
{
    [SerializeField] private Guitar guitar;

    private List<Campfire> fires = new List<Campfire>();
    private int firesLit = 0;
    private bool firesCompleted = false;
    private bool campsiteComplete = false;

    // Campfire.TurnOnCoroutine waits 1 s and then changes the song once its grow time passes
    // 1 s, so the completing song starts about 2 s after the last fire is lit.
    private const float songStartDelay = 2f;

    void Awake()
    {
        // Only the direct children are this campsite's fires.
        foreach (Transform child in transform)
        {
            Campfire fire = child.GetComponent<Campfire>();
            if (fire != null)
            {
                fires.Add(fire);
                // A fire placed lit counts as lit from the start.
                if (fire.TurnedOn)
                    firesLit++;
            }
        }
    }

    void Start()
    {
        // A campsite of a single fire is completed by lighting that fire.
        CheckCompletion();
    }

    /// <summary>
    /// Called by a Campfire right after it is lit.
    /// </summary>
    public void TurnOnFire()
    {
        firesLit++;
        CheckCompletion();
    }

    private void CheckCompletion()
    {
        if (!firesCompleted && fires.Count - firesLit <= 1)
        {
            firesCompleted = true;
            // The fire being lit has already read its flag, so only the remaining fire's lighting
            // and later visits to the lit fires are complete.
            foreach (Campfire fire in fires)
            {
                fire.Complete();
            }
        }

        if (!campsiteComplete && fires.Count > 0 && firesLit >= fires.Count)
        {
            campsiteComplete = true;
            StartCoroutine(RockWithSong());
        }
    }

    private IEnumerator RockWithSong()
    {
        yield return new WaitForSeconds(songStartDelay);

        if (guitar != null)
        {
            guitar.StartRocking();
        }
    }
}
