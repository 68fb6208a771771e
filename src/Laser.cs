/*
 * Converts movement directions and their letter codes into grid offsets. A laser is stored as the
 * square it sits on plus an orientation read from "H" or "V". Offsets use x as the row and y as
 * the column, so UP lowers the row and LEFT lowers the column.
 */
using UnityEngine;

public static class MovementDirectionF
{
    /// <summary>
    /// NONE and any other value give a zero offset, so a unit without a direction stays where it
    /// is.
    /// </summary>
    public static Vector2 MovementDirectionToDiff(MovementDirection direction)
    {
        switch (direction)
        {
            case MovementDirection.UP:
                return new Vector2(-1, 0);
            case MovementDirection.DOWN:
                return new Vector2(1, 0);
            case MovementDirection.LEFT:
                return new Vector2(0, -1);
            case MovementDirection.RIGHT:
                return new Vector2(0, 1);
            default:
                return new Vector2(0, 0);
        }
    }

    /// <summary>
    /// Uses the same letters as the movement codes in CommandTypeToString. Null or any other string
    /// gives NONE.
    /// </summary>
    public static MovementDirection StringToMovementDirection(string s)
    {
        switch(s)
        {
            case "U":
                return MovementDirection.UP;
            case "D":
                return MovementDirection.DOWN;
            case "L":
                return MovementDirection.LEFT;
            case "R":
                return MovementDirection.RIGHT;
            default:
                return MovementDirection.NONE;
        }
    }

    /// <summary>
    /// Example: position (3,4) with LEFT gives (3,3).
    /// </summary>
    public static Vector2 Neighbour(Vector2 position, MovementDirection direction)
    {
        return position + MovementDirectionToDiff(direction);
    }
}

public class Laser
{
    public Square parentSquare;
    public LaserDirection direction;

    public Laser(Square parentSquare, LaserDirection direction)
    {
        this.parentSquare = parentSquare;
        this.direction = direction;
    }

    /// <summary>
    /// Only the exact strings "H" and "V" are recognised; anything else gives NONE.
    /// </summary>
    public static LaserDirection StringToLaserDirection(string s)
    {
        switch (s)
        {
            case "H":
                return LaserDirection.HORIZONTAL;
            case "V":
                return LaserDirection.VERTICAL;
            default:
                return LaserDirection.NONE;
        }
    }
}
