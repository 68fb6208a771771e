/*
 * Bobs the object up and down between its start height and one unit above it, following a sine of
 * time.
 */
using UnityEngine;

public class PlatformLiftTest : MonoBehaviour
{
    private Vector3 startPos;
    private float sinFloat;
    void Start()
    {
        startPos = transform.position;
    }

    void Update()
    {
        sinFloat = Mathf.Sin(Time.time) / 2f + 0.5f;
        transform.position = startPos + new Vector3(0, sinFloat, 0);
    }
}
