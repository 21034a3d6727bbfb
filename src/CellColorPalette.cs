/*
 * Cell colors matched by index to the minimum strength at which each applies.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Cell Color Palette", menuName = "YABB/Cell Color Palette", order = 3)]
public class CellColorPalette : ScriptableObject
{
    public Color[] colors;
    public int[] minCellStrength;
    public Gradient gradient;
}
