/*
 * One grid item as saved: its cell type, an amount and its world position.
 */
using UnityEngine;

[System.Serializable]
public class SavedObject
{
    public CellType type;
    public int amount;
    public Vector3 position;
    
    public SavedObject(CellType type, int amount, Vector3 position)
    {
        this.type = type;
        this.amount = amount;
        this.position = position;
    }
}
