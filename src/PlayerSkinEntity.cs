/*
 * A plain serializable copy of a skin's title, sprite, color and cost, so a skin can be kept
 * inside PlayerData; the copy constructor and the explicit cast from PlayerSkin both build a new
 * entity from the skin's current values.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerSkinEntity
{
    public string title;
    public Sprite sprite;
    public Color color;
    public int cost;

    public PlayerSkinEntity(PlayerSkin skin)
    {
        title = skin.title;
        sprite = skin.sprite;
        color = skin.color;
        cost = skin.cost;
    }

    public PlayerSkinEntity() { }

    /// <summary>
    /// Equality and the hash use the same four fields and the same 71 and 11 mixing as PlayerSkin,
    /// so equal entities hash alike.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        PlayerSkinEntity objAsPart = (PlayerSkinEntity)obj;
                return title == objAsPart.title && sprite == objAsPart.sprite && color == objAsPart.color && cost == objAsPart.cost;
    }
    public static bool operator ==(PlayerSkinEntity a, PlayerSkinEntity b)
    {
        return a.Equals(b);
    }
    public static bool operator !=(PlayerSkinEntity a, PlayerSkinEntity b)
    {
        return !a.Equals(b);
    }

    public override int GetHashCode()
    {

        int hash = 71;
        int factor = 11;
        unchecked
        {
            hash = (hash*factor) ^ title.GetHashCode();
            hash = (hash*factor) ^ sprite.GetHashCode();
            hash = (hash*factor) ^ color.GetHashCode();
            hash = (hash*factor) ^ cost.GetHashCode();
        }
        return hash;
    }

    public static explicit operator PlayerSkinEntity(PlayerSkin skin)
    {
        return new PlayerSkinEntity(skin);
    }

    public override string ToString()
    {
        // Unlike PlayerSkin, the text carries no instance ID.
        return title + "\n" + sprite.name + "\n" + color + "\n" + cost + "\n";
    }
}
