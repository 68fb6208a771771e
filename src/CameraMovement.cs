/*
 * Drives the camera from keyboard and mouse each frame. WASD pans it on the horizontal plane, the
 * scroll wheel moves it along its view ray toward or away from a point ahead, and a right-button
 * drag sets its yaw and clamped pitch. F toggles a fixed mode that restores the starting pose and
 * blocks all other camera input. Holding Shift or Alt also blocks camera input, so the same WASD
 * keys can serve as the unit command hotkeys read by CommandSetter.
 */
using UnityEngine;

public class CameraMovement : MonoBehaviour
{
    public float rotateSpeed = 0.5f;
    public float moveSpeed = 15f;
    public float zoomSpeed = 15f;
    public float minDistance = 5f;
    public float maxDistance = 15f;
    public float minXRotation = 2f;
    public float maxXRotation = 90f;

    private float currentDistance;
    private float currentYRotation;
    private float currentXRotation;
    
    private Vector3 defaultPosition;
    private Quaternion defaultRotation;
    private Vector3 mouseStartPosition;
    private Vector3 mouseStartRotation;
    private bool rotating = false;

    private bool fixedCamera = false;

    void Start()
    {
        // The starting distance from the world origin becomes the zoom distance, but it is only
        // clamped on the first Update, so a start distance of 20 snaps to maxDistance 15 then.
        currentDistance = transform.position.magnitude;
        defaultPosition = transform.position;
        defaultRotation = transform.rotation;
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.F))
        {
            // Only switching the mode on restores the saved pose; switching it off leaves the
            // camera where it is, and currentDistance is not reset.
            fixedCamera = !fixedCamera;
            if(fixedCamera)
            {
                transform.rotation = defaultRotation;
                transform.position = defaultPosition;
            }
        }

        if(fixedCamera)
        {
            return;
        }

        // To avoid interference during key commands
        bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        bool alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
        if(shift || alt)
        {
            return;
        }

        Vector3 mousePosition = Input.mousePosition;
        // Nothing moves while the cursor is outside the game view. This includes the right-button
        // press check below.
        if(mousePosition.x < 0 || mousePosition.y < 0 || mousePosition.x > Screen.width || mousePosition.y > Screen.height)
        {
            return;
        }

        // Forward and right are flattened to the ground plane, so W/S/A/D never change height and
        // pan speed does not depend on pitch.
        Vector3 forwardNormalized = transform.forward;
        forwardNormalized.y = 0;
        forwardNormalized.Normalize();
        Vector3 rightNormalized = transform.right;
        rightNormalized.y = 0;
        rightNormalized.Normalize();
        // The speed is in units per second: at 60 fps each frame moves 15 / 60 = 0.25 units.
        if (Input.GetKey(KeyCode.W))
            transform.position += forwardNormalized * Time.deltaTime * moveSpeed;

        if (Input.GetKey(KeyCode.S))
            transform.position -= forwardNormalized * Time.deltaTime * moveSpeed;

        if (Input.GetKey(KeyCode.A))
            transform.position -= rightNormalized * Time.deltaTime * moveSpeed;

        if (Input.GetKey(KeyCode.D))
            transform.position += rightNormalized * Time.deltaTime * moveSpeed;

        // The pivot is taken before the distance changes, and the camera is put back on the same
        // ray, so zooming keeps that point fixed. For example, distance 10 with a scroll axis of
        // 0.1 gives 10 + 0.1 * 15 = 11.5, moving the camera 1.5 units back.
        Vector3 pivotPosition = transform.position + transform.forward * currentDistance;

        currentDistance = Mathf.Clamp(currentDistance + Input.GetAxis("Mouse ScrollWheel") * zoomSpeed, minDistance, maxDistance);

        Vector3 newPosition = pivotPosition - transform.forward * currentDistance;
        transform.position = newPosition;

        if(Input.GetMouseButtonDown(1))
        {
            rotating = true;
            // The cursor and angles at press time are the reference, so each frame's rotation
            // comes from the total drag offset, not from per-frame deltas.
            mouseStartPosition = mousePosition;
            mouseStartRotation = transform.rotation.eulerAngles;
        }

        // The button is checked as held, not as released, so a release in a frame that returned
        // early above still ends the drag.
        if(!Input.GetMouseButton(1))
        {
            rotating = false;
        }

        if(rotating)
        {
            // Dragging up lowers pitch. From 30 degrees, a 40 pixel upward drag gives 30 - 40 *
            // 0.5 = 10, and the result is kept within 2..90.
            currentXRotation = Mathf.Clamp(mouseStartRotation.x - (Input.mousePosition.y - mouseStartPosition.y) * rotateSpeed, minXRotation, maxXRotation);
            // Yaw is not clamped.
            currentYRotation = mouseStartRotation.y + (Input.mousePosition.x - mouseStartPosition.x) * rotateSpeed;
            // Yaw turns about world up, then pitch turns about the yawed right axis, so roll is
            // always zero. The position is left unchanged.
            Quaternion rotation = Quaternion.identity * Quaternion.AngleAxis(currentYRotation, Vector3.up) * Quaternion.AngleAxis(currentXRotation, Vector3.right);
            transform.rotation = rotation;
        }
    }
}
