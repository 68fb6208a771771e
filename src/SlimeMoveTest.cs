/*
 * Each frame moves the object slightly forward and turns it, so it goes round in a circle.
 */
using UnityEngine;

public class SlimeMoveTest : MonoBehaviour
{

    void Update()
    {
        transform.Translate(Vector3.forward / 60f);
        transform.Rotate(Vector3.up * 1.5f);
    }
}
