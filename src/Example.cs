/*
 * Moves the main orthographic camera so that world point (0,0) lands on the view's bottom-left
 * corner.
 */
using UnityEngine;

public class Example : MonoBehaviour
{
    void Start()
    {
        Camera camera = Camera.main;
        float height = 2f * camera.orthographicSize;
        float width = height * camera.aspect;

        camera.transform.position = new Vector3(width / 2, height / 2, -10f); 
    }
}
