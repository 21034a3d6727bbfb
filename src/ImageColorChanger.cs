/*
 * Cycles UI Image colors through a palette: on each interval the affected images are set to white
 * and cross-faded to the next palette color, wrapping back to the first. Awake chooses the images,
 * this object's own, its children's or both, and records their starting colors. Those colors are
 * faded back in when Active is set to false or the component is disabled. Update advances the
 * timer only while active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ImageColorChanger : MonoBehaviour
{
    public bool startActive = true;
    bool isActive = true;
    /// <summary>
    /// Setting false stops the cycle and fades every image back to its start color; setting true
    /// resumes from the current palette index at the next interval.
    /// </summary>
    public bool Active
    {
        get
        {
            return isActive;
        }
        set
        {
            isActive = value;
            if (!value) SetStartColorToAllItems();
        }
    }

    [SerializeField] private float changeColorInterval = 1f;
    [SerializeField] private float changeColorDuration = 0.75f;
    [SerializeField] private bool ignoreTimeScale = true;
    [SerializeField] private bool useAlpha = true;
    [SerializeField] private AffectObjects ObjectsToAffect;
    [SerializeField] private ColorPalette colorPalette;


    private Image[] items;
    private Color[] startColors;


    float timer;
    int currentColorIndex;
    bool thisObjectHasImage;
    enum AffectObjects
    {
        ThisObjectOnly,
        ChildrenOnly,
        ThisObjectAndChildren
    }
    private void Awake()
    {
        isActive = startActive;
        if (ObjectsToAffect == AffectObjects.ThisObjectOnly)
        {
            items = new Image[1];
            items[0] = GetComponent<Image>();
        }
        else
        {
            // GetComponentsInChildren returns this object's own Image first.
            if (GetComponent<Image>())
            {
                // Marks that index 0 of the found images is this object's own, so ChildrenOnly can
                // skip it.
                thisObjectHasImage = true;
            }
            items = transform.GetComponentsInChildren<Image>();
        }


        startColors = new Color[items.Length];
        for (int i = 0; i < items.Length; i++)
        {
            startColors[i] = items[i].color;
        }
        // The first fade starts here, leaving the index at 1, so the first timed change goes to
        // the second palette color.
        ChangeColor();
    }

    private void Start()
    {
        SetColorToAllItems(colorPalette.colors[0]);
    }

    private void Update()
    {
        if (!isActive) return;

        // Time.deltaTime is scaled time, so the interval does not advance while the time scale is
        // 0, even when the fades ignore time scale.
        timer += Time.deltaTime;
        if (timer >= changeColorInterval)
        {
            ChangeColor();
            timer = 0;
        }
    }

    /// <summary>
    /// CrossFadeColor tints the renderer, and that tint is multiplied by the Image color, so
    /// setting white first lets the palette color show as is. With 3 colors the index runs 0, 1, 2
    /// and wraps to 0.
    /// </summary>
    void ChangeColor()
    {
        if (currentColorIndex >= colorPalette.colors.Length) // Fix for first change
        {
            currentColorIndex = 0;
        }

        int i = 0;

        if (ObjectsToAffect == AffectObjects.ChildrenOnly && thisObjectHasImage)
        {
            i = 1;
        }

        for (; i < items.Length; i++)
        {
            items[i].color = Color.white;
            items[i].CrossFadeColor(colorPalette.colors[currentColorIndex], changeColorDuration, ignoreTimeScale, useAlpha);
        }

        currentColorIndex++;
    }

    void ChangeColor2()
    {
        int i = 0;
        if (ObjectsToAffect == AffectObjects.ChildrenOnly && thisObjectHasImage)
        {
            i = 1;
        }


        for (; i < items.Length; i++)
        {
            Debug.Log("currentColorIndex: " + currentColorIndex + " i: " + i);

            if (currentColorIndex >= colorPalette.colors.Length) // Fix for first change
            {
                currentColorIndex = 0;
            }

            items[i].color = Color.white;
            items[i].CrossFadeColor(colorPalette.colors[currentColorIndex - 1], changeColorDuration, ignoreTimeScale, useAlpha);
            currentColorIndex++;
        }

    }

    IEnumerator CChangeColor()
    {
        var startTime = Time.time;
        var currentDuration = Time.time - startTime;
        var fraction = currentDuration / changeColorDuration;

        if (currentColorIndex >= colorPalette.colors.Length) // Fix for first change
        {
            currentColorIndex = 0;
        }
        Debug.Log("currentColorIndex, colorPalette.colors.Length: " + currentColorIndex + " " + colorPalette.colors.Length);
        int i = 0;

        if (ObjectsToAffect == AffectObjects.ChildrenOnly && thisObjectHasImage)
        {
            i = 1;
        }

        while (i < items.Length)
        {
            items[i].color = Color.Lerp(items[i].color, currentColorIndex + 1 >= colorPalette.colors.Length ? // Fix for end of array
                colorPalette.colors[0] : colorPalette.colors[currentColorIndex + 1], fraction);


            i++;
        }
        currentColorIndex++;
        yield return new WaitForSeconds(changeColorDuration);
    }


    private void SetColorToAllItems(Color color)
    {

        foreach (Image item in items)
        {
            item.color = color;
        }
    }

    /// <summary>
    /// Items and start colors share indices, both filled from the same array in Awake.
    /// </summary>
    public void SetStartColorToAllItems()
    {

        for (int i = 0; i < items.Length; i++)
        {
            items[i].CrossFadeColor(startColors[i], changeColorDuration, ignoreTimeScale, useAlpha);
        }
    }

    private void OnDisable()
    {
        SetStartColorToAllItems();
    }
}
