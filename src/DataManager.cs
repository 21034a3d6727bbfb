/*
 * Saves and loads an object of any type to a file under Application.persistentDataPath with
 * BinaryFormatter. If the file is missing, Load returns a new default instance, which the new()
 * constraint allows.
 */
using UnityEngine;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public static class DataManager<T> where T : new()
{
    public static void Save(T data, string filePath)
    {
        BinaryFormatter bf   = new BinaryFormatter();
        // The file path is persistentDataPath plus "/" plus the given name, so Save and Load must
        // receive the same name.
        using (FileStream file = File.Open(Application.persistentDataPath + "/" + filePath, FileMode.OpenOrCreate))
        {
            bf.Serialize(file, data);
        }
    }

    public static T Load(string filePath)
    {
        if (File.Exists(Application.persistentDataPath + "/" + filePath))
        {
            BinaryFormatter bf   = new BinaryFormatter();
            T data;
            using (FileStream file = File.Open(Application.persistentDataPath + "/" + filePath, FileMode.Open))
            {
                // The cast throws if the file holds a different type than T.
                data = (T)bf.Deserialize(file);
            }
            Debug.Log("File " + filePath + " loaded");
            return data;
        }
        else
        {
            Debug.Log("File " + filePath + " does not exist. Loading default values");
            return new T();
        }
    }

}
