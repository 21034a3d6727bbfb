/*
 * Asset holding an ordered list of colors, created from the Create menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Color Palette", menuName = "YABB/Color Palette", order = 2)]
public class ColorPalette : ScriptableObject
{
    public Color[] colors;
}
