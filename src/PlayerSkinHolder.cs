/*
 * Lists the available skin objects and finds one by title.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerSkinHolder : MonoBehaviour
{
    public GameObject[] playerSkins;

    /// <summary>
    /// Returns the first skin whose title matches; an unknown name falls back to the first skin in
    /// the array, which therefore must not be empty.
    /// </summary>
    public PlayerSkin GetPlayerSkinByName(string name)
    {
        foreach (var item in playerSkins)
        {
            if (item.GetComponent<PlayerSkin>().title == name)
            {
                return item.GetComponent<PlayerSkin>();
            }
        }
        return playerSkins[0].GetComponent<PlayerSkin>();
    }

    public List<GameObject> GetAllSkins()
    {
        List<GameObject> skins = new List<GameObject>();
        foreach (var item in playerSkins)
        {
            skins.Add(item);
        }
        return skins;
    }
}
