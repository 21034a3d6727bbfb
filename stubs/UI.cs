// Stand-ins for Unity's UI (UnityEngine.UI) and TextMesh Pro (TMPro): graphics that hold their
// colour, sprite and text. Nothing is drawn. A cross-fade sets at once the colour that
// canvasRenderer.GetColor() returns.
using UnityEngine;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        CanvasRenderer ownRenderer;

        public CanvasRenderer canvasRenderer => ownRenderer ?? (ownRenderer = new CanvasRenderer());

        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => canvasRenderer.SetColor(targetColor);
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Right }

    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = "";
        public TextAlignmentOptions alignment;
    }
}
