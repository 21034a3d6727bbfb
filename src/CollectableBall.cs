using System;
using UnityEngine;
using TMPro;

public class CollectableBall : MonoBehaviour, ICollectable
{
    #region delegates
    public static event Action<ICollectable, int> OnBonusCollect;
    public static event Action<GameObject> OnObjectDestroyed;
    #endregion

    public int amount;
    public CellType type;

    public TextMeshProUGUI amountText;

    Vector3 startScale;
    float count;
    public Transform borderTransform;

    private void Start()
    {
        // just to keep all values in variable and change it in one place
        amountText.text = "+" + amount.ToString();
        // Shrinks to 40% of the prefab scale on each Start.
        transform.localScale = transform.localScale / 2.5f;

        // this just updates the scale of BallBorder parent thats why 1.15f was choosen
        startScale = borderTransform.localScale * 1.15f;

        // otherwise they all will be in the same phase
        count = UnityEngine.Random.Range(0f, Mathf.PI);
    }

    public void Collect()
    {
        // Both events are raised before deactivation, while the object is still active.
        OnBonusCollect(this, amount);
        OnObjectDestroyed(gameObject);
        gameObject.SetActive(false);
    }

    // animate border by moderating its scale
    void Update()
    {
        count += Time.deltaTime;
        // The border pulses ±10% around startScale at 10 rad/s, a period of about 0.63 s.
        borderTransform.localScale = startScale * (1f + 0.1f * Mathf.Sin(count * 10f));
    }
}
