using UnityEngine;

public class LevelInfo : MonoBehaviour
{
    [System.Serializable]
    public class LevelData
    {
        /// <summary>
        /// Used as the lookup key, so it should be unique per level.
        /// </summary>
        public string levelTag; // Unique identifier for the level
        public bool visited;    // Indicates if the level has been visited
        public bool completed;  // Indicates if the level has been completed
        //memory block related bools
        public bool secretCompleted; // Indicates if the secret has been completed

        /// <summary>
        /// A new record starts unvisited, uncompleted and with the secret not done.
        /// </summary>
        public LevelData(string levelTag)
        {
            this.levelTag = levelTag;
            visited = false;
            completed = false;

            secretCompleted=false;
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
