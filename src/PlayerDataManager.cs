/*
 * Loads player data from a file in the persistent data path in Awake and writes the whole data
 * back each time a PlayerData setter raises OnPlayerDataChange or OnSave. The file stores the JSON
 * of the data as one length-prefixed string behind a fixed header, written by WriteSavedString and
 * read back by ReadSavedString.
 */
using System.IO;
using UnityEngine;

public class PlayerDataManager : MonoBehaviour
{
    private PlayerData _data = new PlayerData();
    public string encryptionKey;
    private string filename;

    public PlayerData Data
    {
        get
        {
            return _data;
        }
    }

    void Awake()
    {
        filename = Path.Combine(Application.persistentDataPath,"PlayerData.dat");
        Load();

        PlayerData.OnPlayerDataChange += OnDataChange;
        PlayerData.OnSave += PlayerData_OnSave;
    }

    private void OnDestroy()
    {
        PlayerData.OnPlayerDataChange -= OnDataChange;
        PlayerData.OnSave -= PlayerData_OnSave;
    }

    private void PlayerData_OnSave(PlayerData data)
    {
        OnDataChange(data);
    }

    void OnDataChange(PlayerData data)
    {
        // Whichever instance raised the event becomes the managed data before it is saved.
        _data = data;
        Save();
    }

    public void Load()
    {
        string jsonString = new PlayerData().ToString();
        if (File.Exists(filename))
        {
            try
            {
                using (FileStream file = File.Open(filename, FileMode.Open))
                {
                    jsonString = ReadSavedString(file);
                }
                Debug.Log("File " + filename + " loaded: " + jsonString);
            }
            catch (IOException e)
            {
                // A file that can't be read leaves the fresh data, which the next change writes
                // over it.
                Debug.LogError(e);
            }
        }

        // Overwrites the existing object, so references to Data taken earlier stay valid; fields
        // missing from the JSON keep their current values.
        JsonUtility.FromJsonOverwrite(jsonString, _data);
    }

    public void Save()
    {
        string data = JsonUtility.ToJson(_data);
        // FileMode.Create truncates any old file, so each save replaces the whole file.
        using (FileStream file = File.Open(filename, FileMode.Create))
        {
            WriteSavedString(file, data);
        }
    }

    public void Delete()
    {
        _data = new PlayerData();
        Save();
    }

    // The save file holds a single string in the binary serialization stream layout
    private static string ReadSavedString(Stream stream)
    {
        // Skips exactly the header WriteSavedString writes: one byte, four Int32 values, the
        // checked marker byte and one more Int32, then reads the length-prefixed string.
        BinaryReader reader = new BinaryReader(stream);
        reader.ReadByte();
        reader.ReadInt32();
        reader.ReadInt32();
        reader.ReadInt32();
        reader.ReadInt32();
        if (reader.ReadByte() != 6)
        {
            throw new IOException("Unexpected save file format");
        }
        reader.ReadInt32();
        return reader.ReadString();
    }

    private static void WriteSavedString(Stream stream, string value)
    {
        BinaryWriter writer = new BinaryWriter(stream);
        writer.Write((byte)0);
        writer.Write(1);
        writer.Write(-1);
        writer.Write(1);
        writer.Write(0);
        writer.Write((byte)6);
        writer.Write(1);
        writer.Write(value);
        writer.Write((byte)11);
        writer.Flush();
    }
}
