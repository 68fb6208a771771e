/*
 * Handles mouse selection of scene objects. It keeps a list of selected objects and puts a ring
 * object under each one as a marker. On a left click, Update raycasts from the camera. Unless
 * Shift is held it clears the old selection, then toggles the hit object in or out. Other scripts
 * get the component through GetInstance, which finds it on the main camera. They can turn clicking
 * off while they set selections themselves. Start must run before any ring is added, because ring
 * scaling reads the constants.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectSelector : MonoBehaviour
{
    /// <summary>
    /// Filled lazily by GetInstance from the main camera, then reused.
    /// </summary>
    private static ObjectSelector instance;

    public GameObject unitSelectionRing;
    public GameObject squareSelectionRing;
    /// <summary>
    /// RemoveFromSelection searches for this child name, so it must match the name the instantiated
    /// ring ends up with under its parent.
    /// </summary>
    public string selectionRingName;

    private List<GameObject> selection = new List<GameObject>();
    private Constants constants;
    private bool selectionEnabled = true;

    void Start()
    {
        constants = Constants.GetInstance();
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0) && selectionEnabled)
        {
            RaycastHit hit;

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hit))
            {
                GameObject other = hit.collider.gameObject;
                if (!(Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift)))
                {
                    ClearSelection();
                }
                // Without Shift the list has just been cleared, so removal here can only happen
                // during a Shift click.
                if (IsInSelection(other))
                {
                    RemoveFromSelection(other);
                } else
                {
                    AddSelection(other);
                }
                Debug.Log(hit.collider.name);
            }
        }
    }

    public void SetSelectionEnabled(bool enabled)
    {
        selectionEnabled = enabled;
    }

    public List<GameObject> GetSelection()
    {
        return selection;
    }

    public GameObject GetFirstSelection()
    {
        return selection.Count > 0 ? selection[0] : null;
    }

    public bool IsInSelection(GameObject anotherSelection)
    {
        return selection.Contains(anotherSelection);
    }

    public GameObject SetSelection(GameObject newSelection)
    {
        ClearSelection();
        return AddSelection(newSelection);
    }

    public GameObject SetSelection(GameObject newSelection, GameObject selectionRing)
    {
        ClearSelection();
        return AddSelection(newSelection, selectionRing);
    }

    /// <summary>
    /// Picks the ring by tag. An object tagged neither "unit" nor "square" is not added, and the
    /// method returns null.
    /// </summary>
    public GameObject AddSelection(GameObject newSelection)
    {
        if (newSelection.CompareTag("unit"))
        {
            return AddSelection(newSelection, unitSelectionRing);
        } else if (newSelection.CompareTag("square"))
        {
            return AddSelection(newSelection, squareSelectionRing);
        } else
        {
            return null;
        }
    }

    public GameObject AddSelection(GameObject newSelection, GameObject selectionRing)
    {
        // The ring is made a child of the selected object, so it moves with it.
        var ring = Object.Instantiate(selectionRing, newSelection.transform);
        var sizes = constants.GetSquareSizes();
        // Example: square sizes (2,3) give a ring scale of (1, 1.5, 0.5).
        ring.transform.localScale = new Vector3(sizes.x, sizes.y, 1) * 0.5f;
        selection.Add(newSelection);
        return ring;
    }

    public void RemoveFromSelection(GameObject oldSelection)
    {
        selection.Remove(oldSelection);
        // Requires a ring child with the configured name. If there is none, Find returns null and
        // reading gameObject throws.
        Object.Destroy(oldSelection.transform.Find(selectionRingName).gameObject);
    }

    public void ClearSelection()
    {
        // Destroys every object tagged "selection" in the whole scene, not only rings under the
        // listed objects.
        var objects = GameObject.FindGameObjectsWithTag("selection");
        foreach (var o in objects)
        {
            Object.Destroy(o);
        }
        selection.Clear();
    }

    public static ObjectSelector GetInstance()
    {
        if (instance == null)
        {
            // Stays null if the main camera has no ObjectSelector.
            instance = Camera.main.GetComponent<ObjectSelector>();
        }
        return instance;
    }
}
