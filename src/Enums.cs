/// <summary>
/// Converts between booleans or characters and the player and square enums. This lets board text
/// and flags become enum values. Characters that are not recognised become UNKNOWN.
/// </summary>
public static class PlayersF
{
    public static Players OppToPlayers(bool opposite)
    {
        // The cast depends on the enum's numeric values: opposite true gives value 0, false gives
        // value 1.
        return (Players)(opposite ? 0 : 1);
    }
}

public static class SquareTypeF
{
    public static SquareType CharToSquareType(char c)
    {
        switch(c)
        {
            case 'P':
                return SquareType.PLANE;
            case 'F':
                return SquareType.FOREST;
            case 'W':
                return SquareType.WATER;
            case 'M':
                return SquareType.MOUNTAIN;
            case 'D':
                return SquareType.DESERT;
            case 'S':
                return SquareType.SPAWN;
            default:
                return SquareType.UNKNOWN;
        }
    }

    public static char SquareTypeToChar(SquareType st)
    {
        switch(st)
        {
            case SquareType.PLANE:
                return 'P';
            case SquareType.FOREST:
                return 'F';
            case SquareType.WATER:
                return 'W';
            case SquareType.MOUNTAIN:
                return 'M';
            case SquareType.DESERT:
                return 'D';
            case SquareType.SPAWN:
                // SPAWN is written as 'P', so reading it back through CharToSquareType gives
                // PLANE, not SPAWN.
                return 'P';
            default:
                return ' ';
        }
    }
}
