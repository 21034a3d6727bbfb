/*
 * Draws the aim as one line renderer per bounce segment: Start creates aimLines copies of the line
 * prefab under this object, and SetPositions stretches line l from points[l] to points[l + 1], so
 * it needs one more point than there are lines.
 */
using UnityEngine;

public class PlayerAim : MonoBehaviour
{
    LineRenderer[] lines;
    public GameObject linePrefab;

    private void Start()
    {
        int lineCount = FindObjectOfType<Player>().aimLines;
        for (int l = 0; l < lineCount; l++)
        {
            Instantiate(linePrefab, transform);
        }

        lines = GetComponentsInChildren<LineRenderer>();
    }

    public void Show(bool show)
    {
        foreach (var line in lines)
        {
            line.enabled = show;
        }
    }

    public void SetColor(Color color)
    {
        foreach (var line in lines)
        {
            line.startColor = color;
            line.endColor = color;
        }
    }

    public void SetPositions(Vector3[] points)
    {
        for (int l = 0; l < lines.Length; l++)
        {
            int fromPos = 0;
            int toPos = 0;
            for (int i = 0; i < 2; i++)
            {
                if (i == 0)
                {
                    fromPos = l;
                    lines[l].SetPosition(i, points[l]);
                }
                else
                {
                    toPos = (l + i);
                    lines[l].SetPosition(i, points[l + i]);
                }
            }

            float distance = Vector2.Distance(points[fromPos], points[toPos]);
            // The repeat count grows with segment length; a segment of length 4 on a line of width
            // 0.5 gets 4.
            lines[l].material.SetFloat("_RepeatCount", distance / lines[l].widthMultiplier / 2);
        }
    }
}
