/*
 * Holds the client's data for its own and enemy units and the scene objects that show them. The
 * protocol thread calls the public parse and create methods to update the data, then sets a
 * schedule flag. Update, on the main thread and only after the board is ready, performs the
 * matching GameObject work and clears the flag that the protocol thread is polling. An own unit's
 * id is its index in ownUnits, which is also its spawn-square index and the number written in
 * serialized commands. Enemy units are rebuilt from scratch on every turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UnitController : MonoBehaviour
{
    public GameObject ownUnitMesh;
    public GameObject kingMark;
    public GameObject enemyUnitMesh;
    public GameObject deadUnitMesh;
    public Transform unitParent;

    public GameObject xPlusMovementIndicator;
    public GameObject xMinusMovementIndicator;
    public GameObject zPlusMovementIndicator;
    public GameObject zMinusMovementIndicator;

    private BoardGenerator boardGenerator;
    private Constants constants;
    private List<FriendlyUnit> ownUnits;
    private List<Unit> enemyUnits;
    /// <summary>
    /// Until GetBoard sets this, Update does nothing, so any schedule flag stays set and the
    /// protocol thread keeps waiting.
    /// </summary>
    private bool boardReady = false;

    private readonly string[] underscoreSep = new string[] { "_" };
    private readonly string[] plusSep = new string[] { "+" };
    private readonly string[] commaSep = new string[] { "," };

    public bool scheduleDestroyEnemyUnitObjects = false;
    public bool scheduleCreateEnemyUnitObjects = false;
    public bool scheduleInstantiateOwnUnits = false;
    public bool scheduleMoveObjectsOfOwnUnits = false;

    private void EmplaceUnit(Unit unit, Square s, bool own)
    {
        s.unit = unit;
        unit.parentSquare = s;
    }
    /// <summary>
    /// The old square is cleared only if it still points to this unit, because another unit may
    /// already have moved onto it in the same parse.
    /// </summary>
    private void MoveUnit(Unit unit, int row, int column)
    {
        if (unit.parentSquare != null && unit.parentSquare.r == row && unit.parentSquare.c == column)
            return;
        if (unit.parentSquare != null && unit.parentSquare.unit == unit)
        {
            unit.parentSquare.unit = null;
        }
        Square newParentSquare = boardGenerator.GetBoardSquare(row, column);
        newParentSquare.unit = unit;
        unit.parentSquare = newParentSquare;
    }
    private void MoveObjectOfUnit(Unit unit)
    {
        Vector2 sizes = constants.GetSquareSizes();
        // Columns map to x and rows to z: with boardMinX -5, a square width of 1.5 and column 2, x
        // = -5 + 2 * 1.5 = -2.
        unit.gameObject.transform.position = new Vector3(constants.boardMinX + unit.parentSquare.c * sizes.x, constants.squareY, constants.boardMinZ + unit.parentSquare.r * sizes.y);

        if (!(unit is FriendlyUnit)) return;

        FriendlyUnit fu = (FriendlyUnit)unit;
        UpdateFriendlyUnitText(fu);

        //destroy command rings
        foreach (Transform t in fu.gameObject.transform.FindChildrenByTag("commandRing"))
        {
            Destroy(t.gameObject);
        }

        //add movement direction
        if (fu.movementDirection != MovementDirection.NONE)
        {
            GameObject movementDirectionPrefab = null;
            // Rows grow along +z, so DOWN, a larger row, uses the z-plus arrow and UP uses
            // z-minus.
            switch (fu.movementDirection)
            {
                case MovementDirection.LEFT:
                    movementDirectionPrefab = xMinusMovementIndicator;
                    break;
                case MovementDirection.RIGHT:
                    movementDirectionPrefab = xPlusMovementIndicator;
                    break;
                case MovementDirection.DOWN:
                    movementDirectionPrefab = zPlusMovementIndicator;
                    break;
                case MovementDirection.UP:
                    movementDirectionPrefab = zMinusMovementIndicator;
                    break;
            }
            GameObject movementDirectionIndicator = Instantiate(movementDirectionPrefab, fu.gameObject.transform);
            movementDirectionIndicator.transform.localScale = new Vector3(sizes.x / 3f, sizes.y / 3f, 0.1f);
        }
    }
    private void InstantiateUnit(Unit unit, bool own)
    {
        Vector2 sizes = constants.GetSquareSizes();
        GameObject toSpawn = own ? ownUnitMesh : enemyUnitMesh;
        GameObject gameObject = Instantiate(toSpawn, Vector3.zero, Quaternion.identity, unitParent);
        // Uses the smaller square side so the unit fits inside a square that is not square.
        gameObject.transform.localScale = Vector3.one * Math.Min(sizes.x, sizes.y);
        unit.gameObject = gameObject;
        gameObject.transform.Find("UnitModel").GetComponent<LikeCameraRotator>().inverted = true;
        if (own && unit is FriendlyUnit && ((FriendlyUnit)unit).isKing) {
            // The king mark is parented to the unit and placed 2 units above it in local space.
            GameObject mark = Instantiate(kingMark, gameObject.transform);
            mark.transform.localPosition = new Vector3(0f, 2f, 0f);
        }
           
        MoveObjectOfUnit(unit);
        if (own) UpdateFriendlyUnitText(unit as FriendlyUnit);
    }
    /// <summary>
    /// Called on every move pass for a dead unit, so its dead marker is destroyed and recreated
    /// each turn at the unit's last square.
    /// </summary>
    private void KillObjectOfUnit(FriendlyUnit fu)
    {
        Destroy(fu.gameObject);
        fu.gameObject = Instantiate(deadUnitMesh, unitParent);
        Vector2 sizes = constants.GetSquareSizes();
        fu.gameObject.transform.position = new Vector3(constants.boardMinX + fu.parentSquare.c * sizes.x, constants.squareY, constants.boardMinZ + fu.parentSquare.r * sizes.y);
        fu.gameObject.transform.localScale = new Vector3(sizes.x / 3f, sizes.y / 3f, 0.1f);
    }
    private void DestroyUnit(Unit unit)
    {
        if (unit.parentSquare != null)
        {
            if (unit.parentSquare.unit == unit)
                unit.parentSquare.unit = null;
            unit.parentSquare = null;
        }
        Destroy(unit.gameObject);
    }

    /// <summary>
    /// Unit i starts on spawnSquares[i] and is the king when i equals kingId; this needs at least
    /// powers.Count spawn squares.
    /// </summary>
    public void CreateOwnUnits(List<int> powers, int kingId)
    {
        ownUnits = new List<FriendlyUnit>();
        for(int i = 0; i < powers.Count; i++)
        {
            FriendlyUnit fu = new FriendlyUnit(i, powers[i], i == kingId, boardGenerator.spawnSquares[i]);
            EmplaceUnit(fu, boardGenerator.spawnSquares[i], true);
            ownUnits.Add(fu);
        }
    }
    private void InstantiateOwnUnits()
    {
        foreach (FriendlyUnit fu in ownUnits)
        {
            InstantiateUnit(fu, true);
        }
    }
    private void MoveObjectsOfOwnUnits()
    {
        foreach (FriendlyUnit fu in ownUnits)
        {
            if (fu.isAlive)
                MoveObjectOfUnit(fu);
            else
                KillObjectOfUnit(fu);
        }
    }

    public FriendlyUnit GetFriendlyUnitById(int id)
    {
        // Relies on a unit's id being its index in ownUnits.
        return ownUnits[id];
    }
    public FriendlyUnit GetFriendlyUnitForGameObject(GameObject friendlyUnitObject)
    {
        foreach(FriendlyUnit fu in ownUnits)
        {
            if (fu.gameObject == friendlyUnitObject)
                return fu;
        }
        return null;
    }

    public void ParseOwnUnitInformation(string rawOwnUnitInformation)
    {
        string[] splitted = rawOwnUnitInformation.Split(underscoreSep, StringSplitOptions.None);
        // Field 2 holds the count and the entries start at field 3. The count is clamped to the
        // entries present and to the number of own units: a count of 5 with 2 entries and 3 units
        // processes 2. Units beyond that count keep their old state.
        int howMany = Math.Min(int.Parse(splitted[2]), Math.Min(splitted.Length - 3, ownUnits.Count));

        for (int i = 0; i < howMany; i++)
        {
            string[] elems = splitted[3 + i].Split(plusSep, StringSplitOptions.None);
            string[] location = elems[0].Split(commaSep, StringSplitOptions.None);
            int row = int.Parse(location[0]);
            int column = int.Parse(location[1]);
            bool alive = (elems[1] == "1");
            int cooldown = int.Parse(elems[2]);
            MovementDirection movementDirection = MovementDirectionF.StringToMovementDirection(elems[3]);

            MoveUnit(ownUnits[i], row, column);
            ownUnits[i].isAlive = alive;
            ownUnits[i].cooldown = cooldown;
            ownUnits[i].movementDirection = movementDirection;
            // Clearing the order means a command is sent for a unit only if it is set again this
            // turn.
            ownUnits[i].nextCommand = null;
        }
    }
    private void DestroyEnemyUnitObjects()
    {
        if (enemyUnits == null) return;
        foreach (Unit u in enemyUnits)
        {
            DestroyUnit(u);
        }
    }
    private void CreateEnemyUnitObjects()
    {
        foreach (Unit u in enemyUnits)
        {
            InstantiateUnit(u, false);
        }
    }
    public void ParseEnemyUnitInformation(string rawEnemyUnitInformation)
    {
        // Each call builds a new list; entries are "row,column" pairs clamped to the count in
        // field 2 just like own units.
        enemyUnits = new List<Unit>();
        string[] splitted = rawEnemyUnitInformation.Split(underscoreSep, StringSplitOptions.None);
        int howMany = Math.Min(int.Parse(splitted[2]), splitted.Length - 3);

        for (int i = 0; i < howMany; i++)
        {
            string[] location = splitted[3 + i].Split(commaSep, StringSplitOptions.None);
            int row = int.Parse(location[0]);
            int column = int.Parse(location[1]);
            Unit enemyUnit = new Unit(boardGenerator.GetBoardSquare(row, column));
            enemyUnits.Add(enemyUnit);
        }
    }

    public string SerializeOwnUnitCommands()
    {
        List<string> wbuf = new List<string>();
        for (int i = 0; i < ownUnits.Count; i++)
        {
            if (ownUnits[i].nextCommand != null)
            {
                wbuf.Add(string.Format("{0},{1}", i, CommandTypeF.CommandTypeToString(ownUnits[i].nextCommand.commandType)));
            }
        }
        // With commands on units 0 and 2 this yields turnPrefix + "OC_2_0,<type>_2,<type>"; with
        // none it ends in "OC_0_".
        return string.Format("{0}{1}_{2}_{3}", Constants.turnPrefix, "OC", wbuf.Count, string.Join(underscoreSep[0], wbuf.ToArray()));
    }

    public void UpdateFriendlyUnitText(FriendlyUnit unit)
    {
        Text text = unit.gameObject.GetComponentInChildren<Text>();
        // Shows cooldown over power, for example "2/5".
        text.text = unit.cooldown + "/" + unit.power;
    }

    IEnumerator GetBoard()
    {
        // Polls every frame until the main camera's BoardGenerator reports the board ready, then
        // keeps that instance.
        yield return new WaitUntil(() => Camera.main.GetComponent<BoardGenerator>().GetBoardReady());
        boardGenerator = Camera.main.GetComponent<BoardGenerator>();
        boardReady = true;
    }
    protected void Start()
    {
        constants = Constants.GetInstance();
        StartCoroutine(GetBoard());
    }
    protected void Update()
    {
        if (!boardReady) return;
        // Each flag is cleared only after its work is done, which releases the protocol thread
        // waiting on it.
        if (scheduleInstantiateOwnUnits)
        {
            InstantiateOwnUnits();
            scheduleInstantiateOwnUnits = false;
        }
        if (scheduleMoveObjectsOfOwnUnits)
        {
            MoveObjectsOfOwnUnits();
            scheduleMoveObjectsOfOwnUnits = false;
        }
        if (scheduleCreateEnemyUnitObjects)
        {
            CreateEnemyUnitObjects();
            scheduleCreateEnemyUnitObjects = false;
        }
        if (scheduleDestroyEnemyUnitObjects)
        {
            DestroyEnemyUnitObjects();
            scheduleDestroyEnemyUnitObjects = false;
        }
    }

}
