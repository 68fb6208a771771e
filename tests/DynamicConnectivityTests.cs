/*
 * Compares DynamicConnectivity with a breadth-first search over an edge set the test keeps itself,
 * on a fixed seed, so a failure repeats the same way each run.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class DynamicConnectivityTests
{
    // Job 14: Link and Cut in random order on a small grid, IsConnected checked against a
    // breadth-first search over the same edges after every step.
    [Fact]
    public void Job14_AnswersAsASearchOverThePresentEdges()
    {
        const int side = 5, n = side * side;
        var random = new System.Random(7);
        var dc = new DynamicConnectivity.DynamicConnectivity(n);
        var present = new HashSet<(int, int)>();
        // Keeps right and down neighbours inside the grid: with side 5, (4, 5) is dropped because
        // 5 % 5 == 0 wraps to the next row, leaving 20 + 20 = 40 edges.
        var grid = Enumerable.Range(0, n).SelectMany(v => new[] { (v, v + 1), (v, v + side) })
            .Where(e => e.Item2 < n && (e.Item2 == e.Item1 + side || e.Item2 % side != 0)).ToList();
        for (int step = 0; step < 3000; step++)
        {
            var edge = grid[random.Next(grid.Count)];
            // Since > binds tighter than ==, a present edge is cut on rolls 1–2 and linked again
            // on 0, and an absent one is linked on 1–2 and cut on 0, so the asserts also cover a
            // repeated Link and a Cut of a missing edge.
            if (random.Next(3) > 0 == present.Contains(edge))
            {
                dc.Cut(edge.Item2, edge.Item1);
                present.Remove(edge);
            }
            else
            {
                dc.Link(edge.Item1, edge.Item2);
                present.Add(edge);
            }
            int a = random.Next(n);
            var reached = new HashSet<int> { a };
            var queue = new Queue<int>(reached);
            while (queue.Count > 0)
            {
                int v = queue.Dequeue();
                foreach (var e in present.Where(e => e.Item1 == v || e.Item2 == v))
                    if (reached.Add(e.Item1 + e.Item2 - v))
                        queue.Enqueue(e.Item1 + e.Item2 - v);
            }
            for (int b = 0; b < n; b++)
                Assert.Equal(reached.Contains(b), dc.IsConnected(a, b));
        }
    }
}
