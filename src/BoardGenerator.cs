/*
 * Builds, mirrors, serialises and draws a square-grid board of terrain types. Generate fills the
 * board with point-symmetric clusters inside a mountain edge and uses a dynamic connectivity graph
 * to keep the spawn squares joined. ParseBoardAndSpawnSquares rebuilds the same board from the
 * text that SerializeBoard and SerializeSpawnSquares produce. Callers, or ParseBoardReduction, set
 * public schedule flags, and Update then runs the matching work once. That work creates or
 * destroys GameObjects for squares, fog and lasers, drawing from the lock-guarded visibleSquares
 * and visibleLasers lists that the parse methods fill.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using UnityEngine;
using DynamicConnectivity;

//
// Board visualization, easier generation of maps, and drawing assist elements
//
public class BoardGenerator : MonoBehaviour
{
    // GameObjects variables
    public Transform boardParent;
    /// <summary>
    /// Terrain prefabs chosen per SquareType by GetGoForSquare; any type without a case, UNKNOWN
    /// included, uses unknownSquare.
    /// </summary>
    public GameObject planeSquare;
    public GameObject forestSquare;
    public GameObject waterSquare;
    public GameObject mountainSquare;
    public GameObject desertSquare;
    public GameObject unknownSquare;
    public GameObject spawnSquare;
    /// <summary>
    /// Instantiated as a child of a square's GameObject to hide it; SetVisibilityOfSquare looks
    /// these children up by the fogOfWar tag, so the prefab's tag must match.
    /// </summary>
    public GameObject fogOfWar;
    public Transform laserParent;
    /// <summary>
    /// Prefabs picked by LaserDirection in UpdateVisibleLasers.
    /// </summary>
    public GameObject horizontalLaser;
    public GameObject verticalLaser;

    /// <summary>
    /// Indexed board[row][column]. Square entries are shared references, so setting a type through
    /// GetBoardSquare or GetOppositeSquare changes the board itself. It is null until Generate or
    /// ParseBoardAndSpawnSquares runs.
    /// </summary>
    public List<List<Square>> board = null;
    /// <summary>
    /// Holds one square of each mirrored spawn pair; the partner is derived with GetOppositeSquare
    /// wherever it is needed.
    /// </summary>
    public List<Square> spawnSquares = null;
    /// <summary>
    /// Filled by ParseVisibleSquares and read by UpdateVisibleSquares and RecreateSquare; each use
    /// after Start locks the list itself.
    /// </summary>
    public List<Square> visibleSquares = null;
    /// <summary>
    /// Rebuilt by ParseVisibleLasers and drawn by UpdateVisibleLasers, both under a lock on the
    /// list.
    /// </summary>
    public List<Laser> visibleLasers = null;

    /// <summary>
    /// Parent for the debug markers made by MarkSquare and ConnectSquares.
    /// </summary>
    public Transform debugParent;
    public GameObject markFrame;

    /// <summary>
    /// Shared settings fetched in Start; the board size and spawn count stored in it are
    /// overwritten when a board is parsed.
    /// </summary>
    Constants constants;
    /// <summary>
    /// Neighbour offsets paired by index: column-1, row+1, column+1, row-1.
    /// </summary>
    private readonly int[] dr = { 0, 1, 0, -1 };
    private readonly int[] dc = { -1, 0, 1, 0 };
    /// <summary>
    /// Separators in the string[] form that String.Split takes together with StringSplitOptions.
    /// </summary>
    private readonly string[] underscoreSep = { "_" };
    private readonly string[] xSep = { "x" };
    private readonly string[] commaSep = { "," };
    /// <summary>
    /// Count of outer rings already turned into mountain and desert by ReduceBoard.
    /// </summary>
    private int boardReductionLevel = 0;
    private static BoardGenerator instance;

    // What has to happen after Update()
    public bool scheduleBoardReduction = false;
    /// <summary>
    /// Argument handed to UpdateVisibleSquares: true clears fog from the listed squares, false fogs
    /// them.
    /// </summary>
    public bool scheduleUpdateVisibleSquares = false;
    public bool scheduleUpdateVisibleSquaresVisible = true;
    public bool scheduleUpdateVisibleLasers = false;
    public bool scheduleMakeAllSquaresFogged = false;
    /// <summary>
    /// Set false when Generate starts and true once every square has a GameObject; read through
    /// GetBoardReady.
    /// </summary>
    private bool boardReady = false;
    public bool scheduleInstantiate = false;
    public bool scheduleGenerate = false;

    private GameObject GetGoForSquare(Square s)
    {
        switch (s.type)
        {
            case SquareType.PLANE: return planeSquare;
            case SquareType.FOREST: return forestSquare;
            case SquareType.WATER: return waterSquare;
            case SquareType.MOUNTAIN: return mountainSquare;
            case SquareType.SPAWN: return spawnSquare;
            case SquareType.DESERT: return desertSquare;
            default: return unknownSquare;
        }
    }

    /// <summary>
    /// Columns map to x and rows to z from the board's minimum corner. The scale subtracts the
    /// margin on both sides so that neighbours show a gap: with square sizes 2 by 2 and a margin of
    /// 0.1 the square is 1.8 wide, leaving 0.2 between neighbours.
    /// </summary>
    private void InstantiateSquare(Square s)
    {
        Vector2 squareSizes = constants.GetSquareSizes();
        Vector3 pos = new Vector3(
            constants.boardMinX + s.c * squareSizes.x,
            constants.squareY,
            constants.boardMinZ + s.r * squareSizes.y
            );
        GameObject square = Instantiate(GetGoForSquare(s), pos, Quaternion.identity, boardParent);
        square.transform.localScale = new Vector3(
            squareSizes.x - 2 * constants.squareMargin,
            constants.squareHeight,
            squareSizes.y - 2 * constants.squareMargin);
        // Stored back on the Square so later destroy, fog and recreate calls can reach it.
        s.gameObject = square;
    }

    private void DestroySquare(Square s)
    {
        Destroy(s.gameObject);
    }

    private void RecreateSquare(Square s)
    {
        // Figured out that Unity doesn't like it when you reassign GameObject and change its type.
        // Workaround: change type in Square struct and destroy & recreate the GameObject.
        DestroySquare(s);
        InstantiateSquare(s);
        // The new object starts without the old fog children, so fog is reapplied: the square
        // stays hidden unless it is in visibleSquares.
        lock (visibleSquares) SetVisibilityOfSquare(s, visibleSquares.Contains(s));
    }

    /// <summary>
    /// Walks the dimensions stored in constants, so board must already hold at least that many rows
    /// and columns.
    /// </summary>
    public void InstantiateBoard()
    {
        for (int r = 0; r < constants.boardHeight; r++)
        {
            for (int c = 0; c < constants.boardWidth; c++)
                InstantiateSquare(board[r][c]);
        }
    }

    /// <summary>
    /// Walks the board's own list sizes rather than the dimensions in constants; a null board means
    /// there is nothing to destroy.
    /// </summary>
    private void DestroyBoard()
    {
        if (board == null) return;
        for (int r = 0; r < board.Count; r++)
        {
            for (int c = 0; c < board[r].Count; c++)
                DestroySquare(board[r][c]);
        }
    }

    public void SetVisibilityOfSquare(int row, int column, bool visible)
    {
        // Coordinates outside the board resolve to a detached Square from GetBoardSquare.
        SetVisibilityOfSquare(GetBoardSquare(row, column), visible);
    }

    private void SetVisibilityOfSquare(Square s, bool visible)
    {
        // Showing removes every fog child; hiding adds one only when none exists, so repeated hide
        // calls never stack fog. UNKNOWN squares are left alone.
        if (s.type == SquareType.UNKNOWN) return;
        if (visible)
        {
            // Destroy all fog
            foreach (GameObject go in s.gameObject.FindChildrenByTag("fogOfWar"))
            {
                Destroy(go);
            }
        }
        else
        {
            if (s.gameObject.FindChildrenByTag("fogOfWar").Count == 0)
            {
                Instantiate(fogOfWar, s.gameObject.transform);
            }
        }
    }

    public Square GetBoardSquare(int r, int c)
    {
        // Checks both the dimensions in constants and the real list sizes. For anything outside,
        // it returns a new Square that is not part of the board, so callers can read its type
        // without a null check, but writes to it are lost.
        if (r < 0 || c < 0 || c >= constants.boardWidth || r >= constants.boardHeight || board == null
            || r >= board.Count || c >= board[r].Count)
            return new Square();
        return board[r][c];
    }

    private Square GetOppositeSquare(Square s)
    {
        // Point reflection through the board centre: on a board of 10 rows by 8 columns, row 2
        // column 3 maps to row 7 column 4, and reflecting twice returns the original square.
        return GetBoardSquare(constants.boardHeight - s.r - 1, constants.boardWidth - s.c - 1);
    }

    private SquareType GetRandomClusterType()
    {
        // Compares one uniform draw in 0..1 against running sums of the four probabilities. With
        // forest 0.3, mountain 0.2, water 0.1 and desert 0.1, a draw of 0.45 gives MOUNTAIN and
        // any draw from 0.7 upward gives PLANE.
        float rnd = UnityEngine.Random.Range(0, 1f);
        if (rnd < constants.forestClusterProbability)
            return SquareType.FOREST;
        else if (rnd < constants.forestClusterProbability + constants.mountainClusterProbability)
            return SquareType.MOUNTAIN;
        else if (rnd < constants.forestClusterProbability + constants.mountainClusterProbability
            + constants.waterClusterProbability)
            return SquareType.WATER;
        else if (rnd < constants.forestClusterProbability + constants.mountainClusterProbability
            + constants.waterClusterProbability + constants.desertClusterProbability)
            return SquareType.DESERT;
        else return SquareType.PLANE;
    }

    /// <summary>
    /// Samples board positions until it hits a PLANE square, or a DESERT square when desertEnabled,
    /// and gives up after nine tries per cell (900 on a 10 by 10 board). On giving up it returns
    /// the fresh Square it started with, and callers skip results whose type is UNKNOWN.
    /// </summary>
    private Square GetRandomPlaneSquare(int maxX = -1, int maxY = -1, bool desertEnabled = false, bool margins = false)
    {
        // The integer Random.Range calls below exclude their upper bound, so with these defaults
        // columns run 0..boardWidth-2 and rows 0..boardHeight-2, and the far border column and row
        // are never sampled.
        if (maxX == -1) maxX = constants.boardWidth - 1;
        if (maxY == -1) maxY = constants.boardHeight - 1;

        Square s = new Square();
        int maxAttempts = constants.boardWidth * constants.boardHeight * 9;
        int attempts = 0;
        while (s.type != SquareType.PLANE
            && (!desertEnabled || s.type != SquareType.DESERT)
            && attempts < maxAttempts)
        {
            // If margins enabled, generate pair of row, column closer to corners.
            int c, r;
            if (!margins)
            {
                c = UnityEngine.Random.Range(0, maxX);
                r = UnityEngine.Random.Range(0, maxY);
            }
            else
            {
                // Each axis picks one side of the centre at random, between
                // clusterMinDistFromBorder from the outer edge and clusterMinDistFromCenter from
                // the middle.
                if (UnityEngine.Random.Range(0, 2) == 1)
                    c = UnityEngine.Random.Range(maxX / 2 + constants.clusterMinDistFromCenter, maxX - constants.clusterMinDistFromBorder);
                else
                    c = UnityEngine.Random.Range(constants.clusterMinDistFromBorder, maxX / 2 - constants.clusterMinDistFromCenter);

                if (UnityEngine.Random.Range(0, 2) == 1)
                    r = UnityEngine.Random.Range(maxY / 2 + constants.clusterMinDistFromCenter, maxY - constants.clusterMinDistFromBorder);
                else
                    r = UnityEngine.Random.Range(constants.clusterMinDistFromBorder, maxY / 2 - constants.clusterMinDistFromCenter);

            }
            attempts++;
            // Positions that still fall within clusterMinDistFromCenter of the middle on either
            // axis are rejected, but they still count as an attempt.
            if (margins && (Math.Abs(maxX / 2 - c) <= constants.clusterMinDistFromCenter
                || Math.Abs(maxY / 2 - r) <= constants.clusterMinDistFromCenter))
                continue;
            s = board[r][c];
        }
        return s;
    }

    private int GetOppositeNum(int n)
    {
        // Same reflection as GetOppositeSquare, on row-major indices: with 10 rows and 8 columns,
        // index 19 (row 2, column 3) maps to 80 - 19 - 1 = 60 (row 7, column 4).
        return constants.boardHeight * constants.boardWidth - n - 1;
    }

    private int GetNumFromSquare(Square s)
    {
        // Row-major index used as the node number in DynamicConnectivity; with 8 columns, row 2
        // column 3 is 19.
        return s.r * constants.boardWidth + s.c;
    }

    private Square GetNewSquareFromNum(int n)
    {
        // Inverse of GetNumFromSquare, returning a detached UNKNOWN Square that is used here only
        // for its coordinates.
        return new Square(SquareType.UNKNOWN, n / constants.boardWidth, n % constants.boardWidth);
    }

    /// <summary>
    /// Coroutine that rebuilds the board data from scratch in this order: border and plane fill,
    /// mirrored spawns, the connectivity graph, then clusters. Each cluster square is placed
    /// together with its mirror, so the board stays point-symmetric.
    /// </summary>
    private IEnumerator Generate()
    {
        // Old GameObjects are destroyed first, while board still refers to them.
        DestroyBoard();
        boardReady = false;

        // Surrounding edge with mountains
        board = new List<List<Square>>();
        for (int r = 0; r < constants.boardHeight; r++)
        {
            List<Square> newRow = new List<Square>();
            for (int c = 0; c < constants.boardWidth; c++)
            {
                var type = r == 0 || c == 0 || r == constants.boardHeight - 1 || c == constants.boardWidth - 1
                    ? SquareType.MOUNTAIN : SquareType.PLANE;
                newRow.Add(new Square(type, r, c));
            }
            board.Add(newRow);
        }

        // Add spawn areas on opposite sides of the map
        spawnSquares = new List<Square>();
        // Spawns are drawn from rows below spawnMaxY and mirrored, so each pair sits on opposite
        // sides of the board; a failed draw is skipped.
        for (int r = 0; r < constants.spawnCount; r++)
        {
            Square s = GetRandomPlaneSquare(maxY: constants.spawnMaxY);
            if (s.type == SquareType.UNKNOWN)
                continue;
            s.type = SquareType.SPAWN;
            GetOppositeSquare(s).type = SquareType.SPAWN;
            spawnSquares.Add(s);

            // Visualize spawn
            if (constants.debugDisplay)
            {
                InstantiateSquare(s);
                InstantiateSquare(GetOppositeSquare(s));
            }
        }

        // DynamicConnectivity - Appendix to Struct
        DynamicConnectivity.DynamicConnectivity dynamicConnectivity =
            new DynamicConnectivity.DynamicConnectivity(constants.boardHeight * constants.boardWidth);
        // Node n stands for the square at row n / width, column n % width. Each non-mountain
        // square is linked to its right and lower neighbours, so every adjacent pair is considered
        // once, from its left or upper square.
        for (int c = 0; c < constants.boardWidth; c++)
        {
            for (int r = 0; r < constants.boardHeight; r++)
            {
                int n = r * constants.boardWidth + c;
                // The mountain border blocks movement: no path may run through it.
                if (board[r][c].type == SquareType.MOUNTAIN)
                    continue;
                if (c + 1 < constants.boardWidth)
                    dynamicConnectivity.Link(n, n + 1);
                if (r + 1 < constants.boardHeight)
                    dynamicConnectivity.Link(n, n + constants.boardWidth);
            }
        }

        // Clustering algorithm loop
        for (int cluster = 0; cluster < constants.clusterCount; cluster++)
        {
            // Generate unexplored starting place for next cluster
            Square firstSquare = GetRandomPlaneSquare(desertEnabled: true);
            if (firstSquare.type == SquareType.UNKNOWN)
                continue;

            // Determine next cluster type by constant weights
            var clusterType = GetRandomClusterType();
            if (constants.debugDisplay)
                Debug.Log("generating cluster " + cluster + " of type " + clusterType);

            // The frontier holds PLANE squares adjacent to the cluster. Growth stops at targetSize
            // accepted squares or when the frontier empties, whichever comes first.
            var frontier = new HashSet<Square> { firstSquare };
            int generated = 0;
            var targetSize = UnityEngine.Random.Range(
                constants.GetClusterMinSizeForType(clusterType),
                constants.GetClusterMaxSizeForType(clusterType));
            while (generated < targetSize && frontier.Count > 0)
            {
                // Next square in the cluster is a random one taken from the frontier.
                int frontierSquareNum = UnityEngine.Random.Range(0, frontier.Count);
                Square newCandidate = null;
                // A HashSet has no index, so the loop counts the random position down while
                // enumerating. Breaking right after Remove keeps the enumeration from continuing
                // over a changed set.
                foreach (var candidate in frontier)
                {
                    if (frontierSquareNum == 0)
                    {
                        newCandidate = candidate;
                        frontier.Remove(candidate);
                        break;
                    }
                    frontierSquareNum--;
                }

                // Visualize frontier
                if (constants.debugDisplay)
                {
                    // Redraws the current links and pauses 0.05 s per step; this is the only place
                    // where Generate yields.
                    ShowConnections(dynamicConnectivity);
                    yield return new WaitForSeconds(0.05f);
                }

                // Determine whether the not-yet-set square doesn't break connectivity
                bool newCandidateSelfValid = true;
                // Only MOUNTAIN and WATER clusters run the connectivity test and cut links;
                // forest, desert and plane clusters skip it.
                if (clusterType == SquareType.MOUNTAIN || clusterType == SquareType.WATER)
                {
                    int candidateNum = GetNumFromSquare(newCandidate);
                    var cutLinks = new Queue<int>(0);
                    // Flags and node numbers are paired by index for the right, left, lower and
                    // upper neighbours. A neighbour off the board is skipped rather than wrapped,
                    // since candidateNum + 1 on the last column would be the first square of the
                    // next row.
                    bool[] noOverflowHappens = { newCandidate.c + 1  < constants.boardWidth,
                        newCandidate.c > 0, newCandidate.r + 1 < constants.boardHeight, newCandidate.r > 0 };
                    int[] effects = { candidateNum + 1, candidateNum - 1, candidateNum + constants.boardWidth, candidateNum - constants.boardWidth };
                    for (int i = 0; i < 4; i++)
                    {
                        if (!noOverflowHappens[i])
                            continue;
                        // for all four walls
                        // if affected square was connected, cut it and store link to cutLinks
                        if (dynamicConnectivity.IsConnected(candidateNum, effects[i]))
                        {
                            dynamicConnectivity.Cut(candidateNum, effects[i]);
                            // Each cut is stored as two queued node numbers so that it can be
                            // undone pair by pair.
                            cutLinks.Enqueue(candidateNum);
                            cutLinks.Enqueue(effects[i]);
                        }
                        // same for opposite wall (!)
                        int oppSqNum = GetOppositeNum(candidateNum);
                        int oppEffectNum = GetOppositeNum(effects[i]);
                        // The mirrored square will take the same type, so its edges are cut too,
                        // and the test below sees the symmetric board.
                        if (dynamicConnectivity.IsConnected(oppSqNum, oppEffectNum))
                        {
                            dynamicConnectivity.Cut(oppSqNum, oppEffectNum);
                            cutLinks.Enqueue(oppSqNum);
                            cutLinks.Enqueue(oppEffectNum);
                        }
                    }
                    // For consecutive spawns i and i+1, checks that spawn i still reaches spawn
                    // i+1, its own mirror and the mirror of i+1. Chained over every i, this puts
                    // all spawns and mirrors in one component, with the last spawn's mirror
                    // covered as the mirror of i+1.
                    for (int i = 0; i < constants.spawnCount - 1; i++)
                    {
                        // if spawns got disconnected, relink, mark this square as invalid
                        if (!dynamicConnectivity.IsConnected(GetNumFromSquare(spawnSquares[i]), GetNumFromSquare(spawnSquares[i + 1]))
                            || !dynamicConnectivity.IsConnected(GetNumFromSquare(spawnSquares[i]),
                            GetNumFromSquare(GetOppositeSquare(spawnSquares[i])))
                            || !dynamicConnectivity.IsConnected(GetNumFromSquare(spawnSquares[i]),
                            GetNumFromSquare(GetOppositeSquare(spawnSquares[i + 1]))))
                        {
                            // On failure every cut is relinked in queue order, restoring the
                            // graph, and the candidate stays PLANE. It has already left the
                            // frontier, so this cluster does not retry it, but later clusters may
                            // pick it.
                            newCandidateSelfValid = false;
                            while (cutLinks.Count > 0)
                                dynamicConnectivity.Link(cutLinks.Dequeue(), cutLinks.Dequeue());
                            if (constants.debugDisplay)
                                MarkSquare(newCandidate);
                            break;
                        }
                    }
                }

                // Validate expansion candidate with dynamicConnectivity, add its neighbours to frontier
                if (newCandidateSelfValid)
                {
                    // The square and its mirror both take the type, keeping the board
                    // point-symmetric; the cuts made above stay, so the graph now reflects the new
                    // blocking squares.
                    newCandidate.type = clusterType;
                    GetOppositeSquare(newCandidate).type = clusterType;

                    // Recreate now or at the end
                    if (constants.debugDisplay)
                    {
                        InstantiateSquare(newCandidate);
                        InstantiateSquare(GetOppositeSquare(newCandidate));
                    }

                    // Expand the cluster
                    generated++;

                    // Add new neighbours to frontier
                    for (int i = 0; i < 4; i++)
                    {
                        // Only PLANE neighbours join the frontier, and the HashSet ignores squares
                        // that are already queued.
                        Square newNeigh = GetBoardSquare(newCandidate.r + dr[i], newCandidate.c + dc[i]);
                        if (newNeigh.type == SquareType.PLANE)
                            frontier.Add(newNeigh);
                    }
                }
            }
        }

        // With debugDisplay only spawns and cluster squares were shown as they were set.
        if (constants.debugDisplay)
        {
            // Creates GameObjects for the squares that were not drawn during the animation;
            // without debugDisplay, Update instantiates the whole board instead.
            foreach (var row in board)
                foreach (var s in row)
                    if (s.gameObject == null)
                        InstantiateSquare(s);
            boardReady = true;
        }
    }

    /// <summary>
    /// Places a full-size copy of frame 0.05 below squareY under debugParent and returns it. A
    /// given material is set on the frame object itself before copying, so it stays on that object
    /// for later calls.
    /// </summary>
    public GameObject MarkSquare(Square s, GameObject frame = null, Material material = null)
    {
        if (frame == null) frame = markFrame;
        if (material != null)
        {
            frame.GetComponent<Renderer>().material = material;
        }
        Vector2 squareSizes = constants.GetSquareSizes();
        Vector3 pos = new Vector3(
            constants.boardMinX + s.c * squareSizes.x,
            constants.squareY - 0.05f,
            constants.boardMinZ + s.r * squareSizes.y
            );
        GameObject go = Instantiate(frame, pos, Quaternion.identity, debugParent);
        go.transform.localScale = new Vector3(squareSizes.x, constants.squareHeight, squareSizes.y);
        return go;
    }

    private void ConnectSquares(Square s1, Square s2)
    {
        // Draws a small marker at the midpoint of two squares, a third of a square in size; for
        // columns 3 and 4 in one row it sits at column 3.5. The connection tag lets
        // ShowConnections clear old markers.
        Vector2 squareSizes = constants.GetSquareSizes();
        Vector3 pos = new Vector3(
            constants.boardMinX + (s1.c + s2.c) / 2f * squareSizes.x,
            constants.squareY + 0.05f,
            constants.boardMinZ + (s1.r + s2.r) / 2f * squareSizes.y
            );
        GameObject go = Instantiate(markFrame, pos, Quaternion.identity, debugParent);
        go.tag = "connection";
        go.transform.localScale = new Vector3(squareSizes.x / 3, constants.squareHeight, squareSizes.y / 3);
    }

    private void ShowConnections(DynamicConnectivity.DynamicConnectivity dynamicConnectivity)
    {
        // Clears earlier markers, then asks IsConnected for each right and lower neighbour pair
        // and draws a marker when the answer is true; the detached squares only supply
        // coordinates.
        foreach (GameObject go in GameObject.FindGameObjectsWithTag("connection"))
        {
            Destroy(go);
        }
        for (int c = 0; c < constants.boardWidth; c++)
        {
            for (int r = 0; r < constants.boardHeight; r++)
            {
                int n = r * constants.boardWidth + c;
                Square sq = GetNewSquareFromNum(n);
                if (c + 1 < constants.boardWidth && dynamicConnectivity.IsConnected(n, n + 1))
                    ConnectSquares(sq, GetNewSquareFromNum(n + 1));
                if (r + 1 < constants.boardHeight && dynamicConnectivity.IsConnected(n, n + constants.boardWidth))
                    ConnectSquares(sq, GetNewSquareFromNum(n + constants.boardWidth));
            }
        }
    }

    public string SerializeBoard()
    {
        // Writes initPrefix, then height x width and an underscore, then one character per square
        // in row-major order; a board of 3 rows by 2 columns becomes the prefix, 3x2_ and six
        // characters.
        var sb = new StringBuilder(constants.boardHeight * constants.boardWidth);
        for (int r = 0; r < constants.boardHeight; r++)
        {
            for (int c = 0; c < constants.boardWidth; c++)
                sb.Append(SquareTypeF.SquareTypeToChar(board[r][c].type));
        }
        return string.Format("{0}{1}x{2}_{3}", Constants.initPrefix, constants.boardHeight, constants.boardWidth, sb);
    }

    public string SerializeSpawnSquares()
    {
        // Writes the count, then only the stored spawn of each pair as row,column fields joined by
        // underscores; two spawns give the prefix followed by 2_1,3_2,5. It reads spawnSquares up
        // to spawnCount, so that many entries must exist.
        List<string> spawnSquareStrings = new List<string>();
        for (int r = 0; r < constants.spawnCount; r++)
        {
            spawnSquareStrings.Add(string.Format("{0},{1}", spawnSquares[r].r, spawnSquares[r].c));
        }
        return string.Format("{0}{1}_{2}", Constants.initPrefix, constants.spawnCount,
            string.Join(underscoreSep[0], spawnSquareStrings.ToArray()));
    }

    public void ParseBoardAndSpawnSquares(string rawBoard, string rawSpawnSquares)
    {
        DestroyBoard();
        // parse raw board message
        string[] boardArgs = rawBoard.Split(underscoreSep, StringSplitOptions.None);
        var dims = boardArgs[1].Split(xSep, StringSplitOptions.None);
        int height = Int32.Parse(dims[0]);
        int width = Int32.Parse(dims[1]);
        // The product is taken as a long so that large dimensions cannot overflow past the length
        // check; characters beyond height*width are ignored.
        if (height < 0 || width < 0 || boardArgs.Length < 3 || (long)height * width > boardArgs[2].Length)
            throw new FormatException("Board message does not match its dimensions");
        // The size is stored before the grid is built, because these loops and GetOppositeSquare
        // read it from constants. Only Square data is built here; GameObjects come from a later
        // InstantiateBoard.
        constants.SetBoardSize(height, width);

        board = new List<List<Square>>();
        for (int r = 0; r < constants.boardHeight; r++)
        {
            var row = new List<Square>();
            for (int c = 0; c < constants.boardWidth; c++)
            {
                row.Add(new Square(
                   SquareTypeF.CharToSquareType(boardArgs[2][r * constants.boardWidth + c]),
                   r, c));
            }
            board.Add(row);
        }

        // parse spawn squares
        string[] spawnArgs = rawSpawnSquares.Split(underscoreSep, StringSplitOptions.None);
        // Field 1 is the count and fields 2 onward are row,column pairs; the count may not exceed
        // the number of fields present.
        int spawnCount = Int32.Parse(spawnArgs[1]);
        if (spawnCount < 0 || spawnCount > spawnArgs.Length - 2)
            throw new FormatException("Spawn squares message does not match its count");
        constants.SetSpawnCount(spawnCount);
        Debug.Log("received spawn squares " + rawSpawnSquares);
        spawnSquares = new List<Square>();
        for (int i = 0; i < constants.spawnCount; i++)
        {
            var spawnCoordinates = spawnArgs[2 + i].Split(commaSep, StringSplitOptions.None);
            Square spawnSquare = GetBoardSquare(int.Parse(spawnCoordinates[0]), int.Parse(spawnCoordinates[1]));
            spawnSquare.type = SquareType.SPAWN;
            // The mirror is marked as well, restoring the half of each pair that
            // SerializeSpawnSquares leaves out.
            GetOppositeSquare(spawnSquare).type = SquareType.SPAWN;
            spawnSquares.Add(spawnSquare);
        }
    }

    public void ParseBoardReduction(string rawMessage)
    {
        var splitMessage = rawMessage.Split(underscoreSep, StringSplitOptions.None);
        // Field 2 equal to 1 requests a reduction in the next Update; any other value is ignored.
        if (Int32.Parse(splitMessage[2]) == 1)
            scheduleBoardReduction = true;
    }

    /// <summary>
    /// Shrinks the playable area by one ring per call. The outermost remaining columns and rows
    /// become MOUNTAIN, and the ring just inside becomes DESERT where it is still PLANE. With 8
    /// rows and 10 columns at level 0, columns 0 and 9 become mountain and columns 1 and 8 turn
    /// plane squares to desert; the row pass then does rows 0, 7, 1 and 6 for columns 1 to 8.
    /// </summary>
    private void ReduceBoard()
    {
        // Once the level reaches half of either dimension no ring is left, so further calls do
        // nothing.
        if (boardReductionLevel >= constants.boardHeight / 2 || boardReductionLevel >= constants.boardWidth / 2)
            return;
        for (int r = boardReductionLevel; r < constants.boardHeight - boardReductionLevel; r++)
        {
            int[] cols = { boardReductionLevel, boardReductionLevel + 1,
                constants.boardWidth - 1 - boardReductionLevel, constants.boardWidth - 2 - boardReductionLevel };
            SquareType[] types = { SquareType.MOUNTAIN, SquareType.DESERT,
                SquareType.MOUNTAIN, SquareType.DESERT };
            for (int i = 0; i < 4; i++)
            {
                if (types[i] == SquareType.DESERT && board[r][cols[i]].type != SquareType.PLANE)
                {
                    //prevent a desert from appearing where it shouldn't
                    continue;
                }
                board[r][cols[i]].type = types[i];
                // Each changed square is rebuilt, because its prefab depends on its type.
                RecreateSquare(board[r][cols[i]]);
            }
        }
        // Starts one column inside the ring, because the column pass already covered the ring's
        // outer columns.
        for (int c = boardReductionLevel + 1; c < constants.boardWidth - boardReductionLevel - 1; c++)
        {
            int[] rows = { boardReductionLevel, boardReductionLevel + 1,
                constants.boardHeight - 1 - boardReductionLevel, constants.boardHeight - 2 - boardReductionLevel };
            SquareType[] types = { SquareType.MOUNTAIN, SquareType.DESERT,
                SquareType.MOUNTAIN, SquareType.DESERT };
            for (int i = 0; i < 4; i++)
            {
                if (types[i] == SquareType.DESERT && board[rows[i]][c].type != SquareType.PLANE)
                {
                    //prevent a desert from appearing where it shouldn't
                    continue;
                }
                board[rows[i]][c].type = types[i];
                RecreateSquare(board[rows[i]][c]);
            }
        }
        boardReductionLevel++;
    }

    public void ParseVisibleSquares(string rawVisibleSquares)
    {
        // Field 2 is the count and fields 3 onward are row,column pairs. The list is cleared
        // before validation, so a malformed message leaves it empty, and the lock keeps
        // UpdateVisibleSquares from seeing a half-filled list.
        lock (visibleSquares)
        {
            visibleSquares.Clear();
            string[] splitMessage = rawVisibleSquares.Split(underscoreSep, StringSplitOptions.None);
            int visibleCount = Int32.Parse(splitMessage[2]);
            if (visibleCount < 0 || visibleCount > splitMessage.Length - 3)
                throw new FormatException("Visible squares message does not match its count");
            for (int i = 0; i < visibleCount; i++)
            {
                string[] coordinates = splitMessage[3 + i].Split(commaSep, StringSplitOptions.None);
                visibleSquares.Add(GetBoardSquare(int.Parse(coordinates[0]), int.Parse(coordinates[1])));
            }
        }
    }

    private void UpdateVisibleSquares(bool visible = true)
    {
        // Applies visibility only to the listed squares; squares that dropped out of the list keep
        // their fog state until another call changes it.
        lock (visibleSquares)
        {
            foreach (Square s in visibleSquares)
            {
                SetVisibilityOfSquare(s, visible);
            }
        }
    }

    public void ParseVisibleLasers(string rawVisibleLasers)
    {
        // Same layout as ParseVisibleSquares, with each entry as row,column,direction; the
        // direction text goes through Laser.StringToLaserDirection.
        lock (visibleLasers)
        {
            visibleLasers.Clear();
            string[] splitMessage = rawVisibleLasers.Split(underscoreSep, StringSplitOptions.None);
            int visibleCount = Int32.Parse(splitMessage[2]);
            if (visibleCount < 0 || visibleCount > splitMessage.Length - 3)
                throw new FormatException("Visible lasers message does not match its count");
            for (int i = 0; i < visibleCount; i++)
            {
                string[] laserBlob = splitMessage[3 + i].Split(commaSep, StringSplitOptions.None);
                visibleLasers.Add(new Laser(
                    GetBoardSquare(
                        int.Parse(laserBlob[0]),
                        int.Parse(laserBlob[1])),
                    Laser.StringToLaserDirection(laserBlob[2])));
            }
        }
    }

    private void UpdateVisibleLasers()
    {
        // Replaces all drawn lasers: every laser-tagged object is destroyed, then the list is
        // drawn again at height 0.4, scaled to half the smaller square side, so square sizes 2 by
        // 3 give a scale of 1.
        foreach (GameObject go in GameObject.FindGameObjectsWithTag("laser"))
        {
            Destroy(go);
        }
        lock (visibleLasers)
        {
            foreach (Laser laser in visibleLasers)
            {
                GameObject laserPrefab;
                switch (laser.direction)
                {
                    case LaserDirection.HORIZONTAL:
                        laserPrefab = horizontalLaser;
                        break;
                    case LaserDirection.VERTICAL:
                        laserPrefab = verticalLaser;
                        break;
                    default:
                        laserPrefab = null;
                        break;
                }
                GameObject laserObject = Instantiate(laserPrefab, laserParent);
                Vector2 squareSizes = constants.GetSquareSizes();
                laserObject.transform.position = new Vector3(
                    constants.boardMinX + laser.parentSquare.c * squareSizes.x,
                    0.4f,
                    constants.boardMinZ + laser.parentSquare.r * squareSizes.y);
                laserObject.transform.localScale = Vector3.one * Math.Min(squareSizes.x, squareSizes.y) / 2;
            }
        }
    }

    private void MakeAllSquaresFogged()
    {
        // Adds fog to every square that has none; SetVisibilityOfSquare skips UNKNOWN squares.
        foreach (List<Square> row in board)
        {
            foreach (Square s in row){
                SetVisibilityOfSquare(s, false);
            }
        }
    }

    public bool GetBoardReady()
    {
        return boardReady;
    }

    // Start is called before the first frame update
    void Start()
    {
        constants = Constants.GetInstance();
        // The lists are created here, so ParseVisibleSquares and ParseVisibleLasers must not run
        // before Start, since locking a null list throws.
        visibleSquares = new List<Square>();
        visibleLasers = new List<Laser>();
    }

    // Update is called once per frame
    void Update()
    {
        // Scheduled work runs in a fixed order and each flag is cleared afterwards, so each
        // request runs once. Because fogging everything comes after the visible-squares update,
        // setting both flags in one frame leaves the whole board fogged.
        if (scheduleInstantiate)
        {
            scheduleInstantiate = false;
            InstantiateBoard();
            boardReady = true;
        }

        if (scheduleGenerate)
        {
            // The coroutine runs to its first yield at once; without debugDisplay it never yields,
            // so the board is complete before InstantiateBoard. With debugDisplay, Generate shows
            // the rest of the board and makes it ready when it ends.
            StartCoroutine(Generate());
            if (!constants.debugDisplay)
            {
                InstantiateBoard();
                boardReady = true;
            }
            scheduleGenerate = false;
        }

        if (scheduleBoardReduction)
        {
            ReduceBoard();
            scheduleBoardReduction = false;
        }

        if (scheduleUpdateVisibleSquares)
        {
            UpdateVisibleSquares(scheduleUpdateVisibleSquaresVisible);
            scheduleUpdateVisibleSquares = false;
        }

        if (scheduleMakeAllSquaresFogged)
        {
            MakeAllSquaresFogged();
            scheduleMakeAllSquaresFogged = false;
        }

        if (scheduleUpdateVisibleLasers)
        {
            UpdateVisibleLasers();
            scheduleUpdateVisibleLasers = false;
        }
    }

    public static BoardGenerator GetInstance()
    {
        // Looks the component up on the main camera on first use and caches it, so BoardGenerator
        // must be attached to that camera.
        if (instance == null)
        {
            instance = Camera.main.GetComponent<BoardGenerator>();
        }
        return instance;
    }
}
