using UnityEngine;

public class LikeCameraRotator : MonoBehaviour
{

    public bool inverted = false;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Copies only the camera's yaw, optionally turned 180 degrees, keeping this object's own
        // tilt.
        float rotation_pos = Camera.main.transform.rotation.eulerAngles.y - (inverted ? 180 : 0);
        transform.eulerAngles = new Vector3(transform.eulerAngles.x, rotation_pos, transform.eulerAngles.z);
        
    }
}
