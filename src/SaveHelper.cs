/*
 * Returns the GameObject assigned in the inspector for each grid cell type.
 */
using UnityEngine;

public class SaveHelper : MonoBehaviour
{
    public GameObject cellSquare;
    public GameObject cellTriangle;
    public GameObject cellTriangle_90;
    public GameObject cellTriangle_180;
    public GameObject cellTriangle_270;
    public GameObject cellCirlce;
    public GameObject cellCoin;
    public GameObject cellSwitchDirection;

    public GameObject GetObjectByType(CellType type)
    {
        switch (type)
        {
            case CellType.Square:
                return cellSquare;
            case CellType.Triangle:
                return cellTriangle;
            case CellType.Triangle_90:
                return cellTriangle_90;
            case CellType.Triangle_180:
                return cellTriangle_180;
            case CellType.Triangle_270:
                return cellTriangle_270;
            case CellType.Bonus_Circle:
                return cellCirlce;
            case CellType.Bonus_Coin:
                return cellCoin;
            case CellType.Switch_Direction:
                return cellSwitchDirection;
            default:
                // Any other type gets a new empty GameObject, created in the current scene on each
                // call.
                return new GameObject();
        }
    }
}
