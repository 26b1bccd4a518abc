using System;
using System.Linq;
using TaldaTor.Toolbox;
using TaldaTor.Toolbox.Logging;

// A short tour of TaldaTor.Toolbox: logging, a cache, pairs of points and the shortest way
// through them.
internal static class Program
{
    private static void Main()
    {
        var log = LoggerFactory.Default.Get("Example");

        var squares = new Cache<int, int> { ValueProvider = it => it * it };
        log.Info($"7 squared is {squares.GetOrUpdate(7)}");

        var stops = new[] { 0.0, 3.0, 4.0, 10.0 };
        var legs = stops.Pairs(PairingStrategy.Polyline).Select(it => $"{it.First}->{it.Second}");
        log.Info($"Legs: {string.Join(", ", legs)}");

        // Stops up to 6 m apart are joined; the way from 0 to 10 goes through 4.
        var graph = new Graph<double>((a, b) => Math.Abs(a - b) <= 6 ? Math.Abs(a - b) : -1, stops);
        graph.FindShortestWay(0.0, 10.0, out var way, out var length);
        log.Info($"Shortest way {string.Join(" -> ", way)}, {length} m = {DoubleUtils.ConvertMToFt(length):0.##} ft");

        log.Info($"SHA-256 of 'NORRIRA': {Hashing.GetSHA256("NORRIRA")}");
    }
}
