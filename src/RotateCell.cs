/*
 * Spins the object about its Z axis at rotationSpeed degrees per second.
 */
using UnityEngine;

public class RotateCell : MonoBehaviour
{
    public float rotationSpeed;

    void Update()
    {
        transform.Rotate(new Vector3(0, 0, Time.deltaTime * rotationSpeed));
    }
}
