/*
 * Cycles the color of TextMeshPro UI text through a palette on a timer. Awake picks the targets
 * (this object's text, its children's, or both) and starts the first fade. Update then calls
 * ChangeColor every changeColorInterval seconds. Each call cross-fades the targets to the next
 * palette color, moving currentColorIndex on and wrapping to zero past the end.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LerpTMPRoColorsInChildren : MonoBehaviour
{
    [SerializeField] AffectObjects ObjectsToAffect;
    [SerializeField] ColorPalette colorPalette;
    TMPro.TextMeshProUGUI[] children;
    [SerializeField] float changeColorInterval = 1;
    [SerializeField] float changeColorDuration = 0.75f;
    float timer;
    int currentColorIndex;
    bool thisObjectHasTMPro;

    enum AffectObjects { ThisObjectOnly, ChildrenOnly, ThisObjectAndChildren }
    
    private void Awake()
    {
        if( ObjectsToAffect == AffectObjects.ThisObjectOnly )
        {
            children = new TMPro.TextMeshProUGUI[1];
            children[0] = GetComponent<TMPro.TextMeshProUGUI>();
        }
        else
        {
            if (GetComponent<TMPro.TextMeshProUGUI>())
            {
                thisObjectHasTMPro = true;
            }
            // GetComponentsInChildren also returns this object's own text when it has one;
            // ChangeColor treats index 0 as that entry.
            children = GetComponentsInChildren<TMPro.TextMeshProUGUI>();
        }

        // Fades to palette color 0 straight away and leaves currentColorIndex at 1, so the first
        // timed change goes to color 1.
        ChangeColor();
    }

    private void Start()
    {
        foreach( var child in children )
        {
            // Sets the base color of every entry to the first palette color, this object's own
            // text included; the next ChangeColor call sets it back to white.
            child.color = colorPalette.colors[ 0 ];
        }
    }

    private void Update()
    {
        timer += Time.deltaTime;
        if( timer >= changeColorInterval )
        {
            ChangeColor();
            // The timer restarts at zero instead of subtracting the interval, so any time past the
            // interval in that frame is dropped.
            timer = 0;
        }
    }

    /// <summary>
    /// Wraps the index before reading the palette, so with three colors successive calls fade to
    /// colors 0, 1, 2, 0 and so on; the palette needs at least one color.
    /// </summary>
    private void ChangeColor()
    {
        // Run out of colors, return to the first color
        if( currentColorIndex >= colorPalette.colors.Length )
        {
            currentColorIndex = 0;
        }

        int start = 0;
        // Only ChildrenOnly skips index 0; ThisObjectAndChildren fades this object's own text too.
        if( ObjectsToAffect == AffectObjects.ChildrenOnly && thisObjectHasTMPro )
        {
            start = 1;
        }

        for( int i = start; i < children.Length; i++ )
        {
                // Set the color to white first to make the cross fade work
                children[i].color = Color.white;
                // The CanvasRenderer tint fades over changeColorDuration in scaled time, alpha
                // included, and is multiplied with the white base color, so the text ends at
                // exactly the palette color.
                children[i].CrossFadeColor( colorPalette.colors[currentColorIndex], changeColorDuration, false, true );
        }
        currentColorIndex++;
    }

    private void ChangeColor2()
    {
        int start = 0;
        if (ObjectsToAffect == AffectObjects.ChildrenOnly && thisObjectHasTMPro)
        {
            start = 1;
        }
        for (int i = start; i < children.Length; i++)
        {
            Debug.Log("currentColorIndex: " + currentColorIndex + " i: " + i);
            // Run out of colors, return to the first color
            if (currentColorIndex >= colorPalette.colors.Length)
            {
                currentColorIndex = 0;
            }

            // Set the color to white first to make the cross fade work
            children[i].color = Color.white;
            children[i].CrossFadeColor(colorPalette.colors[currentColorIndex - 1], changeColorDuration, false, true);
            currentColorIndex++;
        }
    }

    // Coroutine idea got from: https://forum.unity.com/threads/changing-the-color-of-ui-image-smoothly-when-pressing-button.509739/#post-3331112
    private IEnumerator CChangeColor()
    {
        float startTime = Time.time;
        float currentDuration = Time.time - startTime;
        float fraction = currentDuration / changeColorDuration;

        // Run out of colors, return to the first color
        if (currentColorIndex >= colorPalette.colors.Length)
        {
            currentColorIndex = 0;
        }
        Debug.Log("currentColorIndex, colorPalette.colors.Length: " + currentColorIndex + " " + colorPalette.colors.Length);

        int start = 0;
        if (ObjectsToAffect == AffectObjects.ChildrenOnly && thisObjectHasTMPro)
        {
            start = 1;
        }
        for (int i = start; i < children.Length; i++)
        {
            children[i].color = Color.Lerp(children[i].color, currentColorIndex + 1 >= colorPalette.colors.Length ?
                                                                        colorPalette.colors[0] : colorPalette.colors[currentColorIndex + 1], fraction);
        }

        currentColorIndex++;
        yield return new WaitForSeconds(changeColorDuration);
    }
}
