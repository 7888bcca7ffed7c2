/*
 * Starts a memory-shard comic only the first time its shard fires. The comic index is checked
 * against the shownComics list shared on StoryEvents, and only an index not yet listed reaches
 * MemoryShardTrigger. When the player has mushrooms, that index also goes to the level map tab
 * notice and the panel marked newest.
 */
using System.Collections.Generic;
using UnityEngine;

public class ComicTrigger : MonoBehaviour
{
    [SerializeField]
    private int comicIndexToTrigger;
    List<int> listRef;
    HandlePanels handlePanels;

    private void Awake()
    {
        // Passing true lets the search find a HandlePanels even while its object is inactive.
        handlePanels = FindObjectOfType<HandlePanels>(true);
    }

    public void OnShardTriggered(BoundaryBlocks b)
    {
        if (CheckComicsShown())
        {
            StoryEvents.current.MemoryShardTrigger(comicIndexToTrigger, b);

            if (StoryEvents.current.playerHasMushrooms)
            {
                FindObjectOfType<LevelMapCanvas>().OpenTabNotif();
                handlePanels.NewestIs(true, comicIndexToTrigger);
            }
        }
    }

    /// <summary>
    /// Returns true only when comicIndexToTrigger is absent from shownComics, so an empty list
    /// gives true.
    /// </summary>
    bool CheckComicsShown()
    {
        listRef = StoryEvents.current.shownComics;
        for (int i = 0; i < listRef.Count; i++)
        {
            if (listRef[i] == comicIndexToTrigger)
            {
                return false;
            }
        }

        return true;
    }
}
