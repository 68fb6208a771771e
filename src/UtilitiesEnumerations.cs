/// <summary>
/// Enumerations shared across the game for players, unit commands, movement and laser directions,
/// square terrain types and game phases, with an explicit integer value on every member.
/// </summary>
public enum Players
{
    FIRST = 0,
    SECOND = 1,
    UNKNOWN = 2
}

public enum CommandType
{
    NONE = 0,
    UP = 1,
    DOWN = 2,
    LEFT = 3,
    RIGHT = 4,
    SHOOT_UP = 5,
    SHOOT_DOWN = 6,
    SHOOT_LEFT = 7,
    SHOOT_RIGHT = 8
}

public enum MovementDirection
{
    UP = 0,
    DOWN = 1,
    LEFT = 2,
    RIGHT = 3,
    NONE = 4
}

public enum LaserDirection
{
    HORIZONTAL = 0,
    VERTICAL = 1,
    NONE = 2
}

public enum SquareType
{
    PLANE = 0,
    FOREST = 1,
    WATER = 2,
    MOUNTAIN = 3,
    DESERT = 4,
    SPAWN = 5,
    UNKNOWN = 6
}

public enum GameState
{
    PREINIT = 0,
    INIT = 1,
    POWERS = 2,
    TURN = 3,
    ENDED = 4 
}
