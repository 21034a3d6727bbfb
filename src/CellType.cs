/// <summary>
/// Kinds of grid objects; a saved object keeps its kind so SaveHelper can find its prefab.
/// </summary>
public enum CellType
{
    Square,
    Triangle,
    Triangle_90,
    Triangle_180,
    Triangle_270,
    Bonus_Circle,
    Bonus_Coin,
    Switch_Direction
}
