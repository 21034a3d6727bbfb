/*
 * Pairs a cell prefab with its spawn probability and a runtime Min/Max probability range.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Cell Object", menuName = "YABB/Cell Object", order = 1)]
public class CellObject : ScriptableObject
{
    public GameObject ObjectPrefab;
    public float ObjectProbability;

    public float MinProbability { get; set; }
    public float MaxProbability { get; set; }
}
