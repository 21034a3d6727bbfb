using System;
using UnityEngine;
using TMPro;

public class Cell : MonoBehaviour, IHitable
{
    #region delegates
    public static event Action<GameObject> OnObjectDestroyed;
    #endregion

    private int _strength;
    public int Strength
    {
        get
        {
            return _strength;
        }
        set
        {
            // update variable and text
            _strength     = value;
            // Every change, including OnHit, refreshes the text and the color together.
            strengthText.text = _strength.ToString();

            // update color
            SetColor();
        }
    }

    public CellType type;
    public TextMeshProUGUI strengthText;
    public CellColorPalette colorPalette;


    private SpriteRenderer spriteRenderer;

    #region public functions
    public void OnHit()
    {
        // Goes through the setter, so the text and color update before the destroy check.
        Strength--;

        // if cell is destroyed  
        if (Strength <= 0)
        {
            // Raised before deactivation, while the object is still active.
            OnObjectDestroyed(gameObject);
            // when OnObjectDestroyed is broadcasted from here, Cell object is dissapearing. Therefore it is not listening to the event.
            gameObject.SetActive(false);
        }
    }
    #endregion

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        SetColor();
    }

    // set color to a cell depending on it's strength
    private void SetColor()
    {
        // Scans from the highest index, and the first threshold met wins; thresholds {1,5,10} with
        // strength 7 pick colors[1]. Below every threshold, the color stays unchanged.
        for (int i = colorPalette.colors.Length - 1; i >= 0; i--)
        {
            if (Strength >= colorPalette.minCellStrength[i])
            {
                spriteRenderer.color = colorPalette.colors[i];
                break;
            }
        }
    }
}
