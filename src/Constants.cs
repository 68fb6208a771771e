/*
 * Holds settings shared by the scene: the board's grid size and world extents, terrain cluster
 * parameters, spawn settings, message prefixes and the static game state. GetInstance finds the
 * component on the main camera and caches it. GetSquareSizes computes the size of one square
 * lazily and caches it, and SetBoardSize clears that cache so the next call recomputes it.
 */
using UnityEngine;

public class Constants : MonoBehaviour
{
    /// <summary>
    /// Width counts columns along x and height counts rows along z; both divide the world extents
    /// in GetSquareSizes.
    /// </summary>
    public int boardWidth = 15;
    public int boardHeight = 15;
    public float boardMinX = -5;
    public float boardMaxX = 5;
    public float boardMinZ = -5;
    public float boardMaxZ = 5;
    public float squareY = 0.5f;
    public float squareMargin = 0.05f;
    public float squareHeight = 0.1f;
    public float forestClusterProbability = 0.15f;
    public float mountainClusterProbability = 0.25f;
    public float waterClusterProbability = 0.20f;
    public float desertClusterProbability = 0.30f;
    public int forestClusterMinSize = 1;
    public int forestClusterMaxSize = 16;
    public int mountainClusterMinSize = 1;
    public int mountainClusterMaxSize = 16;
    public int waterClusterMinSize = 2;
    public int waterClusterMaxSize = 20;
    public int desertClusterMinSize = 7;
    public int desertClusterMaxSize = 20;
    public int clusterCount = 6;
    public int clusterMinDistFromBorder = 1;
    public int clusterMinDistFromCenter = 2;
    public int spawnMaxY = 5;
    public int spawnCount = 5;
    public bool debugDisplay = false;
    /// <summary>
    /// Each message kind has its own numbered prefix.
    /// </summary>
    public const string namePrefix = "00_";
    public const string initPrefix = "01_";
    public const string powerPrefix = "02_";
    public const string turnPrefix = "03_";
    public const string endPrefix = "04_";
    public const string closePrefix = "05_";
    public const string logPrefix = "06_";
    public const string welcomeMessage = "ehlloo";
    public const string closeMessage = "bye";

    /// <summary>
    /// Const concatenation gives "01_wait" and "01_generate".
    /// </summary>
    public const string waitString = initPrefix + "wait";
    public const string generateString = initPrefix + "generate";

    /// <summary>
    /// The state is static, so every script reads the same value. It starts at PREINIT, and
    /// CommandSetter only accepts commands during TURN.
    /// </summary>
    public static GameState gameState = GameState.PREINIT;

    private Vector2 squareSizes;
    private static Constants instance;

    /// <summary>
    /// Types without cluster settings return -1.
    /// </summary>
    public int GetClusterMaxSizeForType(SquareType st) {
        switch(st) {
            case SquareType.FOREST: return forestClusterMaxSize;
            case SquareType.WATER: return waterClusterMaxSize;
            case SquareType.MOUNTAIN: return mountainClusterMaxSize;
            case SquareType.DESERT: return desertClusterMaxSize;
            default: return -1;
        }
    }

    public int GetClusterMinSizeForType(SquareType st) {
        switch (st) {
            case SquareType.FOREST: return forestClusterMinSize;
            case SquareType.WATER: return waterClusterMinSize;
            case SquareType.MOUNTAIN: return mountainClusterMinSize;
            case SquareType.DESERT: return desertClusterMinSize;
            default: return -1;
        }
    }

    /// <summary>
    /// The parameters are rows then columns, the reverse of width/height order. Zeroing the cached
    /// size forces GetSquareSizes to recompute.
    /// </summary>
    public void SetBoardSize(int rows, int columns) {
        boardWidth = columns;
        boardHeight = rows;
        squareSizes = Vector2.zero;
    }

    public void SetSpawnCount(int spawnCount) {
        this.spawnCount = spawnCount;
    }

    public Vector2 GetSquareSizes() {
        // Zero marks "not yet computed". With the defaults, each square is (5 - -5) / 15 ≈ 0.667
        // units on both axes.
        if (squareSizes == Vector2.zero) {
            squareSizes = new Vector2((boardMaxX - boardMinX) / boardWidth, (boardMaxZ - boardMinZ) / boardHeight);
        }
        return squareSizes;
    }

    void Start()
    {
        
    }

    /// <summary>
    /// The lookup assumes Camera.main exists and carries this component. If it returns null,
    /// instance stays null and the next call tries again.
    /// </summary>
    public static Constants GetInstance() {
        if(instance == null) {
            instance = Camera.main.GetComponent<Constants>();
        }

        return instance;
    }

    void Update()
    {
        
    }
}
