/*
 * Saves and loads JSON files under Unity's persistent data path. Lists go through JsonHelper's
 * wrapper, while single objects use JsonUtility directly. A missing file reads as an empty string,
 * which the loaders turn into an empty list or default(T).
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;


public static class FileHandler
{
    //To Save JSON
    public static void SaveToJSON<T>(List<T> toSave, string filename)
    {
        Debug.Log(GetPath(filename));
        string content = JsonHelper.ToJson<T>(toSave.ToArray());
        WriteFile(GetPath(filename), content);

    }

    public static void SaveToJSON<T>(T toSave, string filename)
    {
        string content = JsonUtility.ToJson(toSave);
        WriteFile(GetPath(filename), content);
    }

    //Get JSON FILE

    public static List<T> ReadListFromJSON<T>(string filename)
    {
        string content = ReadFile(GetPath(filename));
        // A missing file and an empty object both count as no data, so the caller gets an empty
        // list instead of a parse.
        if (string.IsNullOrEmpty(content) || content == "{}")
        {
            return new List<T>();
        }
        return JsonHelper.FromJson<T>(content).ToList();

    }

    public static T ReadFromJSON<T>(string filename)
    {
        string content = ReadFile(GetPath(filename));
        if (string.IsNullOrEmpty(content) || content == "{}")
        {
            // For reference types this is null, so callers must check the result.
            return default(T);
        }
        return JsonUtility.FromJson<T>(content);


    }

    //HELPER methods
    private static string GetPath(string filename)
    {
        return Application.persistentDataPath + "/" + filename;
    }

    private static void WriteFile(string path, string content)
    {
        // FileMode.Create truncates an existing file, so each save replaces the whole content.
        // Disposing the writer also closes this stream.
        FileStream fileStream = new FileStream(path, FileMode.Create);

        using (StreamWriter writer = new StreamWriter(fileStream))
        {
            writer.Write(content);
        }
    }

    private static string ReadFile(string path)
    {


        if (File.Exists(path))
        {
            using (StreamReader reader = new StreamReader(path))
            {
                string content = reader.ReadToEnd();
                return content;
            }
        }
        else
        {
            return "";
        }
    }
}
