using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// What it does:
/// It gradually change the color of the Image or all childrens containing Image component.
/// 
/// How it works:
/// At first it searches for Image components and saves them.
/// Then it updates colors evry delay (changeColorInterval) seconds from the colorPalette
/// You can easly change the object by inspector
/// After it has finished cycling through all the colors it returns to beginning
/// 
/// How to add it:
/// Add this component to any GameObject you want it to change the color of its Image
/// or of the Images of its children.
/// You can also change the ObjectsToAffect in the inspector to affect childrens only
/// 
/// You can also choose whether you want to include alpha in the crossfade (useAlpha)
/// and whether the crossfade ignores timeScale (ignoreTimeScale).
/// </summary>

public class CanvasRendererColorChanger : MonoBehaviour 
{
    [SerializeField] AffectObjects ObjectsToAffect;
    [SerializeField] ColorPalette colorPalette;
    [SerializeField] float changeColorInterval = 1;
    [SerializeField] float changeColorDuration = 0.75f;
    [SerializeField] bool ignoreTimeScale = true;
    [SerializeField] bool useAlpha = true;

    private Image[] children;
    private float timer;
    private int currentColorIndex;
    private bool thisObjectHasImage;

    /// <summary>
    /// ChildrenOnly and ThisObjectAndChildren both collect Images from this object and its
    /// children.
    /// </summary>
    private enum AffectObjects { ThisObjectOnly, ChildrenOnly, ThisObjectAndChildren} 

	void Awake () 
	{
        // affect only this object
        if(ObjectsToAffect == AffectObjects.ThisObjectOnly)
        {
            children    = new Image[1];
            children[0] = GetComponent<Image>();
        }
        
        // affect children objects
        else
        {
            // if this object has an Image then its always the first in array
            if(GetComponent<Image>())
            {
                // GetComponentsInChildren returns this object's own Image first, so this flag lets
                // ChildrenOnly skip index 0.
                thisObjectHasImage = true;
            }

            children = transform.GetComponentsInChildren<Image>();
        }

        ChangeColor ();
	}

    void Start()
    {
        foreach (var x in children)
        {
            x.color = colorPalette.colors[0];
        }
    }

    void Update () 
	{
        timer += Time.deltaTime;

        // The interval uses scaled time even when ignoreTimeScale applies to the fade.
        if (timer >= changeColorInterval)
        {
            ChangeColor ();
            timer = 0;
        }
        
	}

    // affects children (if has) and this object if has
    void ChangeColor()
    {
        // Wraps around; with 3 colors the order is 0,1,2,0.
        if(currentColorIndex >= colorPalette.colors.Length)
        {
            currentColorIndex = 0;
        }

        Debug.Log("currentColorIndex, colorPalette.colors.Length: " + currentColorIndex + " " + colorPalette.colors.Length);
        
        int i = 0;

        // if affects children only and this object has an image it will not count because its not intended to affect it
        if (ObjectsToAffect == AffectObjects.ChildrenOnly && thisObjectHasImage)
        {
            // Skips this object's own Image, which sits at index 0.
            i = 1;
        }

        
        for (; i < children.Length; i++)
        {
            // start from white and tween to the current color in colorPalette.colors
            children[i].color = Color.white;
            children[i].CrossFadeColor(colorPalette.colors[currentColorIndex], changeColorDuration, ignoreTimeScale, useAlpha);
        }

        currentColorIndex++;
    }
    
    void OnDisable()
    {

    }
}
