/*
 * Spins the object five degrees per frame about the vertical axis.
 */
using UnityEngine;

public class RotateScript : MonoBehaviour
{
    void Update()
    {
        transform.Rotate(Vector3.up * 5f);
    }
}
