// The game's scene. In Unity a scene file creates these objects and hands each script its fields;
// here the start builds them in code, with blank placeholder prefabs (no art) that carry just the
// tags, names, children and components that the scripts look up.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Scene
{
    /// <summary>
    /// Every top-level object made through Root, in the order made; the inactive prefab holder
    /// comes first.
    /// </summary>
    public readonly List<GameObject> roots = new List<GameObject>();
    public readonly GameObject mainCamera, units, canvas;
    readonly GameObject prefabs;

    /// <summary>
    /// Creates an object with the given components and no parent, and records it in roots.
    /// </summary>
    GameObject Root(string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        roots.Add(go);
        return go;
    }

    /// <summary>
    /// Reparents with SetParent, which keeps the world pose; every parent passed here sits at the
    /// origin unrotated, so the child's local pose stays zero.
    /// </summary>
    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform);
        return go;
    }

    /// <summary>
    /// A blank template under the inactive holder, carrying only a name, a tag and components; its
    /// clones keep the tag and take the name plus "(Clone)".
    /// </summary>
    GameObject Prefab(string name, string tag, params Type[] components)
    {
        GameObject go = Child(prefabs, name, components);
        go.tag = tag;
        return go;
    }

    /// <summary>
    /// A UI child with a RectTransform and a Text; the Text component is returned, not the object,
    /// which is the type the scripts' Text fields take.
    /// </summary>
    Text UiText(GameObject parent, string name)
    {
        return Child(parent, name, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
    }

    public Scene()
    {
        // Prefabs live under an inactive object: no messages, not found by tag.
        prefabs = Root("Prefabs");
        // Only the holder is switched off, never the prefabs themselves, so each prefab's own
        // active flag stays on and clones placed under active parents come out active.
        prefabs.SetActive(false);

        mainCamera = Root("Main Camera", typeof(Camera), typeof(Constants), typeof(BoardGenerator), typeof(ObjectSelector), typeof(CameraMovement));
        mainCamera.tag = "MainCamera";
        // Above the board, looking down at its middle.
        mainCamera.transform.position = new Vector3(0, 11, -4);
        // Pitch 70° about X turns forward to about (0, −0.94, 0.34); from height 11 that ray meets
        // the ground after about 11.7 units, at z ≈ −4 + 4.0 = 0.
        mainCamera.transform.rotation = Quaternion.Euler(new Vector3(70, 0, 0));

        var board = mainCamera.GetComponent<BoardGenerator>();
        board.boardParent = Root("Board").transform;
        board.laserParent = Root("Lasers").transform;
        board.debugParent = Root("Debug").transform;
        // The seven square kinds share the tag "square" and a Collider and differ only by name,
        // which is how the tests tell them apart, for example ForestSquare(Clone).
        board.planeSquare = Prefab("PlaneSquare", "square", typeof(Collider));
        board.forestSquare = Prefab("ForestSquare", "square", typeof(Collider));
        board.waterSquare = Prefab("WaterSquare", "square", typeof(Collider));
        board.mountainSquare = Prefab("MountainSquare", "square", typeof(Collider));
        board.desertSquare = Prefab("DesertSquare", "square", typeof(Collider));
        board.unknownSquare = Prefab("UnknownSquare", "square", typeof(Collider));
        board.spawnSquare = Prefab("SpawnSquare", "square", typeof(Collider));
        // The tests call a square fogged when it has a child with this tag.
        board.fogOfWar = Prefab("FogOfWar", "fogOfWar");
        board.horizontalLaser = Prefab("HorizontalLaser", "laser");
        board.verticalLaser = Prefab("VerticalLaser", "laser");
        board.markFrame = Prefab("MarkFrame", "Untagged");

        var selector = mainCamera.GetComponent<ObjectSelector>();
        selector.unitSelectionRing = Prefab("SelectionRing", "selection");
        selector.squareSelectionRing = Prefab("SelectionRing", "selection");
        // Both ring prefabs are named SelectionRing, so a clone of either is named
        // SelectionRing(Clone), the one name to look a ring up by under its object.
        selector.selectionRingName = "SelectionRing(Clone)";

        canvas = Root("Canvas", typeof(RectTransform), typeof(Canvas));
        // This object holds the three unit scripts and is also given as the parent of placed
        // units, so its children are the units the tests count.
        units = Root("Units", typeof(UnitController), typeof(PowerSelector), typeof(CommandSetter));

        var unitController = units.GetComponent<UnitController>();
        unitController.unitParent = units.transform;
        unitController.ownUnitMesh = Prefab("OwnUnit", "unit", typeof(Collider));
        // Children are cloned along with the prefab and keep their own names, so a unit's
        // UnitModel and UnitText are found by these names; the enemy prefab gets no text.
        Child(unitController.ownUnitMesh, "UnitModel", typeof(LikeCameraRotator));
        UiText(unitController.ownUnitMesh, "UnitText");
        unitController.enemyUnitMesh = Prefab("EnemyUnit", "unit", typeof(Collider));
        Child(unitController.enemyUnitMesh, "UnitModel", typeof(LikeCameraRotator));
        unitController.kingMark = Prefab("KingMark", "Untagged");
        unitController.deadUnitMesh = Prefab("DeadUnit", "Untagged");
        unitController.xPlusMovementIndicator = Prefab("MovingXPlus", "commandRing");
        unitController.xMinusMovementIndicator = Prefab("MovingXMinus", "commandRing");
        unitController.zPlusMovementIndicator = Prefab("MovingZPlus", "commandRing");
        unitController.zMinusMovementIndicator = Prefab("MovingZMinus", "commandRing");

        var powerSelector = units.GetComponent<PowerSelector>();
        powerSelector.upperPowerSelectionText = UiText(canvas, "UpperPowerSelectionText");
        powerSelector.lowerPowerSelectionText = UiText(canvas, "LowerPowerSelectionText");
        powerSelector.bottomStatusText = UiText(canvas, "BottomStatusText");

        var commandSetter = units.GetComponent<CommandSetter>();
        commandSetter.unitParent = units.transform;
        commandSetter.emptyCommandRing = Prefab("EmptyCommandRing", "commandRing");
        commandSetter.xPlusMovementRing = Prefab("MoveXPlusRing", "commandRing");
        commandSetter.xMinusMovementRing = Prefab("MoveXMinusRing", "commandRing");
        commandSetter.zPlusMovementRing = Prefab("MoveZPlusRing", "commandRing");
        commandSetter.zMinusMovementRing = Prefab("MoveZMinusRing", "commandRing");
        commandSetter.xPlusShootRing = Prefab("ShootXPlusRing", "commandRing");
        commandSetter.xMinusShootRing = Prefab("ShootXMinusRing", "commandRing");
        commandSetter.zPlusShootRing = Prefab("ShootZPlusRing", "commandRing");
        commandSetter.zMinusShootRing = Prefab("ShootZMinusRing", "commandRing");

        var serverConnector = Root("ServerConnector", typeof(ServerConnector)).GetComponent<ServerConnector>();
        serverConnector.unitParent = units.transform;
        serverConnector.waitingStatusText = UiText(canvas, "WaitingStatusText");
        serverConnector.inputField = Child(canvas, "GameNameInput", typeof(RectTransform), typeof(InputField)).GetComponent<InputField>();

        var runner = Root("UserScriptRunner", typeof(UserScriptRunner)).GetComponent<UserScriptRunner>();
        runner.unitParent = units.transform;
        // The assisting program's texts and objects go under this second canvas and this plain
        // holder, which the tests count to see them appear and go.
        runner.userCanvas = Root("UserCanvas", typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>();
        runner.userObjects = Root("UserObjects");
        runner.textPrefab = Prefab("AssistText", "Untagged", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        runner.sqTextPrefab = Prefab("AssistSqText", "Untagged");
        // The square text prefab is an empty object whose Text sits in a child named Text, reached
        // by GetComponentInChildren in the tests.
        UiText(runner.sqTextPrefab, "Text");
        runner.sqObjectPrefabs = new[] { Prefab("SqObject0", "Untagged"), Prefab("SqObject1", "Untagged"), Prefab("SqObject2", "Untagged") };

        // Scene dressing beside the board.
        Root("Spinner", typeof(RotateScript)).transform.position = new Vector3(7, 0.5f, 3);
        Root("Platform", typeof(PlatformLiftTest)).transform.position = new Vector3(7, 0, 0);
        Root("Slime", typeof(SlimeMoveTest)).transform.position = new Vector3(7, 0.5f, -3);
    }
}
