/*
 * Represents a unit by the square it stands on. FriendlyUnit adds power, cooldown, a king flag, an
 * alive flag, a movement direction and a queued command.
 */
using UnityEngine;

public class Unit
{
    public Square parentSquare;
    public GameObject gameObject;

    public Unit()
    {
        // Places the unit on a new UNKNOWN square at (0,0) that belongs to no board.
        parentSquare = new Square(SquareType.UNKNOWN, 0, 0);
    }

    public Unit(Square parentSquare)
    {
        this.parentSquare = parentSquare;
    }

    public override string ToString()
    {
        return "A unit on " + parentSquare.r + "," + parentSquare.c;
    }
}

public class FriendlyUnit : Unit
{
    public int power;
    public int cooldown;
    public MovementDirection movementDirection;
    public bool isKing;
    public bool isAlive;
    public Command nextCommand;
    int id;

    public FriendlyUnit(int id, int power, bool isKing, Square parentSquare) : base(parentSquare)
    {
        this.id = id;
        this.power = power;
        // The cooldown starts equal to the unit's power.
        this.cooldown = power;
        this.isKing = isKing;
        this.isAlive = true;
        this.movementDirection = MovementDirection.NONE;
    }

    /// <summary>
    /// Example: standing on (2,5) and moving UP gives (1,5); with NONE the current cell comes back.
    /// </summary>
    public Vector2 GetNextPos()
    {
        return new Vector2(parentSquare.r, parentSquare.c) + MovementDirectionF.MovementDirectionToDiff(movementDirection);
    }

    /// <summary>
    /// A new command is queued only while the unit has no movement direction. Otherwise the request
    /// is dropped and the earlier nextCommand stays.
    /// </summary>
    public void SetNewCommandIfNotMoving(CommandType commandType)
    {
        if (movementDirection == MovementDirection.NONE)
        {
            nextCommand = new Command(id, commandType);
        }
    }
}
