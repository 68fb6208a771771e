/*
 * Turns command types into short text codes and back, and sorts them into moves and shots. Command
 * pairs a unit id with one such type. StringToCommandType builds a shared lookup table the first
 * time it gets a non-null string. It maps the code to an index, then switches on that index, so
 * null and unknown codes both come back as NONE.
 */
using System.Collections.Generic;

public static class CommandTypeF
{
    /// <summary>
    /// True only for the four plain moves; the shot types and NONE give false.
    /// </summary>
    public static bool is_movement(CommandType ct)
    {
        switch (ct)
        {
            case CommandType.UP:
            case CommandType.DOWN:
            case CommandType.LEFT:
            case CommandType.RIGHT:
                return true;
            default:
                return false;
        }
    }
    public static bool is_combat(CommandType ct)
    {
        switch (ct)
        {
            case CommandType.SHOOT_UP:
            case CommandType.SHOOT_DOWN:
            case CommandType.SHOOT_LEFT:
            case CommandType.SHOOT_RIGHT:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Moves get one letter and shots get an "S" prefix. Any value without a code, such as NONE,
    /// gives an empty string, which StringToCommandType turns back into NONE.
    /// </summary>
    public static string CommandTypeToString(CommandType ct)
    {
        switch (ct)
        {
            case CommandType.UP:
                return "U";
            case CommandType.DOWN:
                return "D";
            case CommandType.LEFT:
                return "L";
            case CommandType.RIGHT:
                return "R";
            case CommandType.SHOOT_UP:
                return "SU";
            case CommandType.SHOOT_DOWN:
                return "SD";
            case CommandType.SHOOT_LEFT:
                return "SL";
            case CommandType.SHOOT_RIGHT:
                return "SR";
            default:
                return "";
        }
    }

    /// <summary>
    /// Static lookup from text code to index, filled on the first non-null call of
    /// StringToCommandType and reused afterwards.
    /// </summary>
    static Dictionary<string, int> map;
    public static CommandType StringToCommandType(string s)
    {
        // A null argument never builds the map; the switch below also tests for null before it
        // reads the map.
        if (null != s && map == null)
        {
            map = new Dictionary<string, int>(8) {
                {"U", 0},
                {"D", 1},
                {"L", 2},
                {"R", 3},
                {"SU", 4},
                {"SD", 5},
                {"SL", 6},
                {"SR", 7}
            };
        }

        // Null or unmatched input gives 8 and falls to NONE. For example, "SL" gives 6 and
        // SHOOT_LEFT, while "sl" fails the case-sensitive lookup and gives NONE.
        switch (null != s && map.TryGetValue(s, out int i) ? i : 8)
        {
            case 0:
                return CommandType.UP;
            case 1:
                return CommandType.DOWN;
            case 2:
                return CommandType.LEFT;
            case 3:
                return CommandType.RIGHT;
            case 4:
                return CommandType.SHOOT_UP;
            case 5:
                return CommandType.SHOOT_DOWN;
            case 6:
                return CommandType.SHOOT_LEFT;
            case 7:
                return CommandType.SHOOT_RIGHT;
            default:
                return CommandType.NONE;
        }
    }
}

/// <summary>
/// One order for one unit. FriendlyUnit.SetNewCommandIfNotMoving creates these using the unit's id.
/// </summary>
public class Command
{
    public int unitId;
    public CommandType commandType;

    public Command(int unitId, CommandType commandType)
    {
        this.unitId = unitId;
        this.commandType = commandType;
    }

    public override string ToString()
    {
        return "Command unit " + unitId + " type " + commandType.ToString();
    }
}
