/*
 * During the TURN state, lets the player give selected units their next command and shows that
 * command as a ring object over each unit. Shift plus a WASD key issues a move, and Alt plus the
 * key issues a shot. Other code can queue units in unitsScheduledToUpdateRing, and Update redraws
 * their rings under a lock before it reads keys. Space sets the static commandsReady flag, after
 * which Update does nothing until that flag is cleared. TransformExtensions supplies the recursive
 * tag search used to find old rings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class TransformExtensions {
    /// <summary>
    /// The search is depth first and post-order: descendants are added before the node itself. The
    /// node itself is included when its tag matches.
    /// </summary>
    public static List<Transform> FindChildrenByTag(this Transform transform, params string[] tags) {
        List<Transform> results = new List<Transform>();
        // The children are copied to a list before the search recurses into them.
        foreach (Transform child in transform.Cast<Transform>().ToList()) {
            results.AddRange(FindChildrenByTag(child, tags));
        }

        // A node matches if its tag equals any of the given tags, so an empty tag list matches
        // nothing.
        if (tags.Any(transform.CompareTag)) {
            results.Add(transform);
        }

        return results;
    }

    /// <summary>
    /// Unity's overloaded == makes destroyed objects compare equal to null, and this filter drops
    /// them.
    /// </summary>
    public static List<GameObject> FindChildrenByTag(this GameObject gameObject, params string[] tags) {
        return gameObject.transform.FindChildrenByTag(tags)
                                   .Select(tran => tran.gameObject)
                                   .Where(gameOb => gameOb != null)
                                   .ToList();
    }
}

public class CommandSetter : MonoBehaviour {
    /// <summary>
    /// The flag is static and shared by every instance. Once it is true, Update returns at once.
    /// </summary>
    public static bool commandsReady = false;
    public GameObject emptyCommandRing, xPlusMovementRing, xMinusMovementRing, zPlusMovementRing, zMinusMovementRing, xPlusShootRing, xMinusShootRing, zPlusShootRing, zMinusShootRing;
    public Transform unitParent;

    private Constants constants;
    private ObjectSelector objectSelector;
    private UnitController unitController;
    /// <summary>
    /// The lock only protects against writers that lock this same list.
    /// </summary>
    public List<FriendlyUnit> unitsScheduledToUpdateRing;

    void Start() {
        constants = Constants.GetInstance();
        objectSelector = ObjectSelector.GetInstance();
        unitController = unitParent.GetComponent<UnitController>();
        unitsScheduledToUpdateRing = new List<FriendlyUnit>();
    }

    /// <summary>
    /// Screen-style names map to axes: LEFT/RIGHT use -x/+x and UP/DOWN use -z/+z. Any other type
    /// gets the empty ring.
    /// </summary>
    private GameObject GetRingForCommandType(CommandType ct) {
        switch(ct) {
            case CommandType.LEFT: return xMinusMovementRing;
            case CommandType.RIGHT: return xPlusMovementRing;
            case CommandType.UP: return zMinusMovementRing;
            case CommandType.DOWN: return zPlusMovementRing;
            case CommandType.SHOOT_LEFT: return xMinusShootRing;
            case CommandType.SHOOT_RIGHT: return xPlusShootRing;
            case CommandType.SHOOT_UP: return zMinusShootRing;
            case CommandType.SHOOT_DOWN: return zPlusShootRing;
            default: return emptyCommandRing;
        }
    }
    private void UpdateRingForUnit(FriendlyUnit fu) {
        // A living unit that is moving keeps its current ring untouched. Dead or stationary units
        // lose their old rings, and dead units or units with no queued command get no new one.
        if(fu.isAlive && fu.movementDirection != MovementDirection.NONE) return;
        foreach(Transform child in fu.gameObject.transform.FindChildrenByTag("commandRing")) {
            Destroy(child.gameObject);
        }

        if (!fu.isAlive || fu.nextCommand == null) return;

        GameObject ringGameObject = GetRingForCommandType(fu.nextCommand.commandType);

        GameObject ring = Instantiate(ringGameObject, fu.gameObject.transform);
        Vector2 squareSizes = constants.GetSquareSizes();
        // The ring sits 0.3 above the unit's origin and is scaled to a third of a square in local
        // space. With the default 10 / 15 size, that is about 0.222.
        ring.transform.localPosition = new Vector3(0, 0.3f, 0);
        ring.transform.localScale = new Vector3(squareSizes.x / 3, squareSizes.y / 3, 0.1f);
    }

    void Update() {
        // Input is only read during TURN and before the commands are confirmed.
        if (Constants.gameState != GameState.TURN || commandsReady) return;

        lock(unitsScheduledToUpdateRing) {
            foreach(FriendlyUnit fu in unitsScheduledToUpdateRing) {
                UpdateRingForUnit(fu);
            }
            unitsScheduledToUpdateRing.Clear();
        }

        // Confirming returns at once, so no hotkey is read in the same frame.
        if(Input.GetKeyDown(KeyCode.Space)) {
            commandsReady = true;
            return;
        }


        // These are parallel arrays: entry i pairs a key and its required Shift/Alt state with a
        // command. Shift+S gives UP and Alt+A gives SHOOT_LEFT.
        int N = 8;
        KeyCode[] hotKeys = new KeyCode[] {KeyCode.S, KeyCode.W, KeyCode.A, KeyCode.D,
                                           KeyCode.S, KeyCode.W, KeyCode.A, KeyCode.D};
        bool[] shiftPressed = new bool[] {true, true, true, true,
                                          false, false, false, false};
        bool[] altPressed = new bool[] {false, false, false, false,
                                        true, true, true, true};
        CommandType[] commandTypes = new CommandType[] {CommandType.UP, CommandType.DOWN, CommandType.LEFT, CommandType.RIGHT,
                                                        CommandType.SHOOT_UP, CommandType.SHOOT_DOWN, CommandType.SHOOT_LEFT, CommandType.SHOOT_RIGHT};
        bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        bool alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);

        List<GameObject> gameObjects = objectSelector.GetSelection();

        for(int i = 0; i < N; i++) {
            // The modifiers must match exactly. Plain WASD, or Shift and Alt together, matches no
            // entry, which leaves plain WASD to the camera.
            if(!Input.GetKeyDown(hotKeys[i]) || shift != shiftPressed[i] || alt != altPressed[i]) {
                continue;
            }

            foreach (GameObject go in gameObjects) {
                // Only objects tagged "unit" for which a FriendlyUnit is returned receive the
                // command.
                if (!go.CompareTag("unit")) {
                    continue;
                }

                FriendlyUnit fu = unitController.GetFriendlyUnitForGameObject(go);

                if (fu == null) {
                    continue;
                }

                fu.SetNewCommandIfNotMoving(commandTypes[i]);
                // The ring is redrawn at once. A living unit that is already moving keeps its
                // ring, per UpdateRingForUnit.
                UpdateRingForUnit(fu);
            }
        }
    }
}
