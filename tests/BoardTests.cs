using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BoardTests
{
    /// <summary>
    /// Squares reached from the first spawn without crossing mountain or water.
    /// </summary>
    static HashSet<int> Reachable(string cells, int height, int width, int start)
    {
        var reached = new HashSet<int> { start };
        var queue = new Queue<int>(reached);
        while (queue.Count > 0)
        {
            int n = queue.Dequeue(), r = n / width, c = n % width;
            foreach (int next in new[] { r > 0 ? n - width : -1, r < height - 1 ? n + width : -1, c > 0 ? n - 1 : -1, c < width - 1 ? n + 1 : -1 })
                if (next >= 0 && cells[next] != 'M' && cells[next] != 'W' && reached.Add(next))
                    queue.Enqueue(next);
        }
        return reached;
    }

    // Job 3: on "01_generate" the client generates the board, shows it and sends it with its spawns.
    [Fact]
    public void Job03_GeneratesAMirroredBoardWhoseSpawnsStayConnected()
    {
        using (var session = new Session())
        {
            session.AcceptName();
            session.Send("01_generate");
            string[] board = session.Read().Split('_'), spawns = session.Read().Split('_');

            Assert.Equal("15x15", board[1]);
            string cells = board[2];
            var generator = session.Get<BoardGenerator>();
            Assert.Equal(225, generator.boardParent.Cast<Transform>().Count());
            Assert.All(Enumerable.Range(0, 225).Where(n => n / 15 % 14 == 0 || n % 15 % 14 == 0), n => Assert.Equal('M', cells[n]));
            Assert.Equal("5", spawns[1]);
            var spawnNumbers = spawns.Skip(2).Select(s => s.Split(',').Select(int.Parse).ToArray())
                .SelectMany(rc => new[] { rc[0] * 15 + rc[1], 224 - rc[0] * 15 - rc[1] }).ToList();
            Assert.All(spawnNumbers, n => Assert.Equal(SquareType.SPAWN, generator.board[n / 15][n % 15].type));
            // The terrain is random: boards generated again must keep their spawns connected too.
            for (int i = 0; i < 15; i++)
            {
                var reached = Reachable(cells, 15, 15, spawnNumbers[0]);
                Assert.All(spawnNumbers, n => Assert.Contains(n, reached));
                generator.scheduleGenerate = true;
                session.Frame();
                cells = generator.SerializeBoard().Split('_')[2];
                spawnNumbers = generator.spawnSquares.SelectMany(s => new[] { s.r * 15 + s.c, 224 - s.r * 15 - s.c }).ToList();
            }
        }
    }

    // Job 12: with the debug display on, generation runs over frames, with a marker between each
    // pair of linked squares and a frame on each rejected candidate.
    [Fact]
    public void Job12_DebugGenerationShowsLinksAndRejectionsOverFrames()
    {
        using (var session = new Session())
        {
            session.Frame();
            var constants = session.scene.mainCamera.GetComponent<Constants>();
            var generator = session.Get<BoardGenerator>();
            constants.debugDisplay = true;
            constants.SetBoardSize(7, 7);
            constants.spawnCount = 2;
            constants.forestClusterProbability = 0;
            constants.mountainClusterProbability = 1;
            constants.mountainClusterMinSize = 12;
            constants.clusterCount = 4;
            Vector2 size = constants.GetSquareSizes();
            var seen = new System.Collections.Generic.HashSet<string>();
            // Whether a candidate is rejected depends on where the spawns fall: up to five boards.
            for (int board = 0; board < 5 && !generator.debugParent.Cast<Transform>().Any(t => !t.CompareTag("connection")); board++)
            {
                generator.scheduleGenerate = true;
                session.Frame();
                Assert.False(generator.GetBoardReady());
                for (int frame = 0; frame < 300; frame++)
                {
                    GameObject[] links = GameObject.FindGameObjectsWithTag("connection");
                    Assert.NotEmpty(links);
                    // Between two squares: half a square off the grid along one axis only.
                    Assert.All(links, l => Assert.Equal(1, new[] { (l.transform.position.x - constants.boardMinX) / size.x, (l.transform.position.z - constants.boardMinZ) / size.y }
                        .Count(v => System.Math.Abs(v - System.Math.Round(v)) > 0.25)));
                    seen.Add(string.Join(" ", links.Select(l => l.transform.position)));
                    session.Frame();
                }
            }
            Assert.True(seen.Count > 2);
            Assert.Contains(generator.debugParent.Cast<Transform>(), t => t.name == "MarkFrame(Clone)" && !t.CompareTag("connection"));
        }
    }

    // The parsers refuse a board frame shorter than its dimensions, and spawn or visible-squares
    // counts larger than their entries.
    [Fact]
    public void ParsersRefuseFramesThatDoNotMatchTheirCounts()
    {
        using (var session = new Session())
        {
            session.Frame();
            var generator = session.Get<BoardGenerator>();
            Assert.Throws<System.FormatException>(() => generator.ParseBoardAndSpawnSquares("01_2x3_MMMMM", "01_0"));
            Assert.Throws<System.FormatException>(() => generator.ParseBoardAndSpawnSquares("01_2x3_MMMMMM", "01_2_0,0"));
            generator.ParseBoardAndSpawnSquares("01_2x3_MMMMMM", "01_1_0,0");
            Assert.Throws<System.FormatException>(() => generator.ParseVisibleSquares("03_v_2_0,0"));
        }
    }

    // Each reduction turns the outer ring to mountain and the plane inside it to desert, until
    // the level reaches half the board.
    [Fact]
    public void BoardReductionStopsAtItsLimit()
    {
        using (var session = new Session())
        {
            session.Frame();
            var generator = session.Get<BoardGenerator>();
            generator.ParseBoardAndSpawnSquares("01_5x5_" + new string('P', 25), "01_0");
            generator.scheduleInstantiate = true;
            session.Frame();
            for (int turn = 0; turn < 3; turn++)
            {
                generator.ParseBoardReduction("03_b_1");
                session.Frame();
            }
            Assert.Equal("01_5x5_MMMMMMMMMMMMDMMMMMMMMMMMM", generator.SerializeBoard());
            Assert.Equal("DesertSquare(Clone)", generator.board[2][2].gameObject.name);
        }
    }
}
