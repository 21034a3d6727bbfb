/*
 * Shows a bonus amount on a star and, on collection, reports the amount and its object through
 * static events, then hides it.
 */
using System;
using TMPro;
using UnityEngine;

public class CollectableStar : MonoBehaviour, ICollectable
{
    [SerializeField] public int amount;
    [SerializeField] public CellType type;
    [SerializeField] public TextMeshProUGUI amountText;

    public static event Action<ICollectable, int> OnBonusCollect;
    public static event Action<GameObject> OnObjectDestroyed;

    private void Start()
    {
        amountText.text = "+" + amount.ToString();
        // Shrinks the scale set in the editor, so a scale of 1 becomes 0.4.
        transform.localScale = transform.localScale / 2.5f;
    }

    public void Collect()
    {
        // Each event needs a subscriber before this runs.
        OnBonusCollect(this, amount);
        OnObjectDestroyed(gameObject);
        gameObject.SetActive(false);
    }
}
