/*
 * Holds one board cell: its terrain type, row and column, any unit on it and its scene object. The
 * empty constructor makes an unplaced cell at row -1, column -1.
 */
using UnityEngine;

public class Square
{
    public SquareType type;
    public int r, c;
    public Unit unit = null;
    public GameObject gameObject;

    public Square() : this(SquareType.UNKNOWN, -1, -1) {}

    public Square(SquareType type, int r, int c)
    {
        this.type = type;
        this.r = r;
        this.c = c;
    }

    public override string ToString()
    {
        return type.ToString() + " " + r + " " + c;
    }
}
