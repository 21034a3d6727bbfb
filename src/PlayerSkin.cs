/*
 * Shop entry for one player skin: Start copies its sprite, color and cost into the entry's image
 * and cost text. Two skins are equal when title, sprite, color and cost all match, and the hash
 * mixes the same four fields, so equal skins hash alike.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PlayerSkin : MonoBehaviour
{
    public string title;
    public Sprite sprite;
    public Color color;
    public int cost;

    [Header("Transforms")]
    public Image image;
    public Transform appliedPanel;
    public Transform costPanel;
    public TMPro.TextMeshProUGUI costText;

    private void Start()
    {
        ApplySkinData();
    }

    public void ApplySkinData()
    {
        image.sprite = sprite;
        image.color = color;
        costText.text = cost.ToString();
    }

    public override bool Equals(object obj)
    {
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        PlayerSkin objAsPart = (PlayerSkin)obj;
                return title == objAsPart.title && sprite == objAsPart.sprite && color == objAsPart.color && cost == objAsPart.cost;
    }
    public static bool operator ==(PlayerSkin a, PlayerSkin b)
    {
        return a.Equals(b);
    }
    public static bool operator !=(PlayerSkin a, PlayerSkin b)
    {
        return !a.Equals(b);
    }

    public override int GetHashCode()
    {

        // Starts at 71 and for each field multiplies by 11 and XORs in the field's hash; unchecked
        // lets the product wrap, and the first step gives 781 XOR the title hash.
        int hash = 71;
        int factor = 11;
        unchecked
        {
            hash = (hash * factor) ^ title.GetHashCode();
            hash = (hash * factor) ^ sprite.GetHashCode();
            hash = (hash * factor) ^ color.GetHashCode();
            hash = (hash * factor) ^ cost.GetHashCode();
        }
        return hash;
    }

    public override string ToString()
    {
        return title + "\n" + sprite.name + "\n" + color + "\n" + cost + "\nid: " + GetInstanceID();
    }
}
