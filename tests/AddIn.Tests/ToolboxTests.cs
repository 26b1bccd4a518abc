/*
 * Checks the TaldaTor.Toolbox helpers without Revit: caches, null checks and scope functions,
 * tolerance and units, pairing, enumerable helpers, shortest paths, hashing, the logging pipeline,
 * rotating log files, comparers, string affixes, versions and data protection. Each test builds
 * its own objects and asserts concrete results, including the exceptions thrown on null, empty or
 * malformed input. Of these tests, only the rotation test writes files, and it deletes them in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using TaldaTor.Toolbox;
using TaldaTor.Toolbox.Logging;
using Xunit;
using ToolboxVersion = TaldaTor.Toolbox.Version;

namespace AddIn.Tests
{
    public class ToolboxTests
    {
        [Fact]
        public void CacheRunsTheProviderOncePerKeyAndOnlyNullKeyCacheHoldsNull()
        {
            int calls = 0;
            // The provider counts its calls; the second GetOrUpdate of "abc" is served from the
            // cache, so calls stays at 1.
            var cache = new Cache<string, int> { ValueProvider = key => { calls++; return key.Length; } };
            Assert.Equal(3, cache.GetOrUpdate("abc"));
            Assert.Equal(3, cache.GetOrUpdate("abc"));
            Assert.Equal(1, calls);
            // Cache refuses a null key, and a cache without ValueProvider throws once it has to
            // compute a value.
            Assert.Throws<ArgumentNullException>(() => cache.GetOrUpdate(null));
            Assert.Throws<InvalidOperationException>(() => new Cache<string, int>().GetOrUpdate("x"));

            // NullKeyCache takes null as a key: SetAndGet stores 7 under it, and Clear removes it
            // again.
            var nullKeys = new NullKeyCache<string, int>();
            Assert.False(nullKeys.Contains(null));
            nullKeys.SetAndGet(null, 7);
            Assert.Equal(7, nullKeys.GetOrThrow(null));
            nullKeys.Clear();
            Assert.False(nullKeys.TryGet(null, out _));
        }

        [Fact]
        public void CheckAndScopeFunctions()
        {
            // Without a name NotNull throws NullReferenceException; with a name it throws
            // ArgumentNullException whose ParamName is that name.
            Assert.Throws<NullReferenceException>(() => Check.NotNull(null));
            Assert.Equal("value", Assert.Throws<ArgumentNullException>(() => Check.NotNull(null, "value")).ParamName);
            // Apply runs the action and returns the receiver. Let returns the block's result.
            // TakeIf keeps the value when the predicate holds and gives null otherwise, and
            // TakeUnless does the reverse.
            var list = new List<int>().Apply(it => it.Add(1));
            Assert.Equal(new[] { 1 }, list);
            Assert.Equal(4, "four".Let(it => it.Length));
            Assert.Null("a".TakeIf(it => it.Length > 1));
            Assert.Equal("ab", "ab".TakeIf(it => it.Length > 1));
            Assert.Null("ab".TakeUnless(it => it.Length > 1));
            // Let refuses a null receiver before running the block.
            Assert.Throws<ArgumentNullException>(() => ((string) null).Let(it => it.Length));
            // The result must match the folder of the test assembly.
            Assert.Equal(Path.GetDirectoryName(GetType().Assembly.Location), CommonUtils.GetAssemblyDirectory());
        }

        [Fact]
        public void DoubleUtilsToleranceAndUnits()
        {
            // 1e-10 lies inside the tolerance and 1e-8 outside it, so the bound sits between the
            // two.
            Assert.True(1.0.IsAlmostEqualTo(1.0 + 1e-10));
            Assert.False(1.0.IsAlmostEqualTo(1.0 + 1e-8));
            // A foot is 0.3048 m, so 10 ft gives 3.048 m and back; 1 ft is 304.8 mm, so 25 mm is
            // 25 / 304.8 ≈ 0.082 ft.
            Assert.Equal(3.048, DoubleUtils.ConvertFtToM(10), 9);
            Assert.Equal(10, DoubleUtils.ConvertMToFt(3.048), 9);
            Assert.Equal(304.8, DoubleUtils.ConvertFtToMm(1), 9);
            Assert.Equal(25 / 304.8, DoubleUtils.ConvertMmToFt(25), 9);
        }

        [Fact]
        public void PairingStrategies()
        {
            var items = new[] { 1, 2, 3, 4 };
            // From 1..4, Sequential takes disjoint neighbours (1,2),(3,4); Polyline takes each
            // consecutive pair, three in all; Combinations takes every unordered pair, 4·3/2 = 6.
            Assert.Equal(new[] { (1, 2), (3, 4) }, Pairs(items, PairingStrategy.Sequential));
            Assert.Equal(new[] { (1, 2), (2, 3), (3, 4) }, Pairs(items, PairingStrategy.Polyline));
            Assert.Equal(new[] { (1, 2), (1, 3), (1, 4), (2, 3), (2, 4), (3, 4) }, Pairs(items, PairingStrategy.Combinations));
            // An empty input gives no pairs, but Polyline needs at least two items and Sequential
            // an even count, so three items throw.
            Assert.Empty(new int[0].Pairs(PairingStrategy.Sequential));
            Assert.Throws<ArgumentException>(() => new[] { 1 }.Pairs(PairingStrategy.Polyline));
            Assert.Throws<ArgumentException>(() => new[] { 1, 2, 3 }.Pairs(PairingStrategy.Sequential));
            // Pair equality goes by value and order, so (1,2) differs from (2,1).
            Assert.Equal(new Pair<int>(1, 2), new Pair<int>(1, 2));
            Assert.NotEqual(new Pair<int>(1, 2), new Pair<int>(2, 1));
        }

        [Fact]
        public void EnumerableHelpers()
        {
            // The first item per key is kept: "a2" shares 'a' with "a1" and is dropped; with the
            // case-insensitive comparer "A2" falls to "a1" as well.
            Assert.Equal(new[] { "a1", "b1" }, new[] { "a1", "b1", "a2" }.DistinctBy(it => it[0]));
            Assert.Equal(new[] { "a1", "b1" }, new[] { "a1", "A2", "b1" }.DistinctBy(it => it.Substring(0, 1), StringComparer.OrdinalIgnoreCase));
            Assert.Equal(new[] { 1, 2, 3 }, new[] { 1, 2, 3, 4 }.SkipLast(1));
            // Only the trailing zeros go, and the inner 0 stays.
            Assert.Equal(new[] { 1, 0, 2 }, new[] { 1, 0, 2, 0, 0 }.SkipLastWhile(it => it == 0));
            Assert.True(new int[0].None());
            Assert.False(new[] { 1 }.None(it => it == 1));
            var target = new List<int> { 1 };
            // Called as static methods: AddRange appends 2 and 3, and ForEach sums 1 + 2 + 3 = 6.
            EnumerableUtils.AddRange(target, new[] { 2, 3 });
            int sum = 0;
            EnumerableUtils.ForEach(target, it => sum += it);
            Assert.Equal(6, sum);
        }

        [Fact]
        public void GraphFindsTheShortestWayNotTheFirstOne()
        {
            // Weights are looked up under the two names sorted and joined, so "AB" serves both
            // directions; -1 marks a missing edge.
            Graph<string> Build(Dictionary<string, double> weights, params string[] nodes) =>
                new Graph<string>((a, b) => weights.TryGetValue(string.Concat(new[] { a, b }.OrderBy(it => it)), out var w) ? w : -1, nodes);
            // A–B directly costs 10, while A–C–B costs 1 + 1 = 2, so the search must take the
            // longer hop count; D has no edges.
            var graph = Build(new Dictionary<string, double> { ["AB"] = 10, ["AC"] = 1, ["BC"] = 1 }, "A", "B", "C", "D");

            Assert.True(graph.FindShortestWay("A", "B", out var way, out var length));
            Assert.Equal(new[] { "A", "C", "B" }, way);
            Assert.Equal(2, length);

            // Zero-weight edges between nodes at the same distance, and a weight far above the
            // others, still lead the way back to the start.
            Assert.True(Build(new Dictionary<string, double> { ["PQ"] = 1, ["QR"] = 0, ["RS"] = 0 }, "P", "R", "S", "Q")
                .FindShortestWay("P", "S", out way, out length));
            // The length is 1 + 0 + 0 = 1, with Q, R and S all at distance 1 from P.
            Assert.Equal(new[] { "P", "Q", "R", "S" }, way);
            Assert.Equal(1, length);
            Assert.True(Build(new Dictionary<string, double> { ["AB"] = 0.1, ["BC"] = 1e8 }, "A", "B", "C")
                .FindShortestWay("A", "C", out way, out _));
            // The only way passes B, although B–C weighs 1e8.
            Assert.Equal(new[] { "A", "B", "C" }, way);

            // No way reaches D: the result is false and the way is empty.
            Assert.False(graph.FindShortestWay("A", "D", out way, out _));
            Assert.Empty(way);
            // A start equal to the end, or a node outside the graph, is refused with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => graph.FindShortestWay("A", "A", out _, out _));
            Assert.Throws<ArgumentException>(() => graph.FindShortestWay("A", "E", out _, out _));
        }

        [Fact]
        public void HashesOfKnownInputs()
        {
            // Known digests of "abc", as lowercase hex; the stream overload over the three bytes
            // must give the same MD5 as the string overload.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Hashing.GetMD5("abc"));
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Hashing.GetSHA256("abc"));
            using (var stream = new MemoryStream(new byte[] { 97, 98, 99 }))
            {
                Assert.Equal(Hashing.GetMD5("abc"), Hashing.GetMD5(stream));
            }
        }

        [Fact]
        public void LoggingPassesLevelsBetweenFiltersAndFormatsLines()
        {
            var output = new StringWriter();
            // Trace is below the factory's Debug high-pass, and Error is above the processor's
            // Warn low-pass. RepetitionLogFilter(2) lets the same message through twice, so the
            // third "same" is dropped. The formatter prints level, ':' and message, and replaces
            // any exception text with "!".
            var factory = LoggerFactory.Create()
                .AttachFilter(new LogLevelHighPassFilter(LogLevel.Debug))
                .AttachProcessor(LogProcessor.Create()
                    .AttachFilter(new LogLevelLowPassFilter(LogLevel.Warn))
                    .AttachFilter(new RepetitionLogFilter(2))
                    .AttachWriter(StreamLogWriter.Create().WithTextWriter(output)
                        .WithFormatter(LogFormatter.Create().LogLevel().And(":").Message().And(null).Exception().Transform(it => it == null ? null : "!"))))
                .Build();
            // Logger names are trimmed, so " Net " and "Net" return the same logger.
            var logger = factory.Get(" Net ");
            Assert.Same(logger, factory.Get("Net"));

            logger.Trace("t");
            logger.Debug("d");
            logger.Info("same");
            logger.Info("same");
            logger.Info("same");
            logger.Warn("w", new Exception());
            logger.Error("e");

            // What remains: Debug, two Info lines and the Warn line ending in "!" for its
            // exception.
            Assert.Equal(new[] { "Debug:d", "Info:same", "Info:same", "Warn:w!" },
                output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void DefaultFormatPutsTheExceptionOnItsOwnLine()
        {
            var output = new StringWriter();
            var logger = LoggerFactory.Create().AttachProcessor(LogProcessor.Create()
                .AttachWriter(StreamLogWriter.Create().WithTextWriter(output))).Build().GetDefault();

            logger.Info("plain");
            logger.Error("failed", new InvalidOperationException("boom"));

            // Split on both breaks, so the lines come apart whichever break the formatter or the
            // exception text uses.
            var lines = output.ToString().Split(new[] { Environment.NewLine, "\n" }, StringSplitOptions.None);
            // The default line reads date, time, a padded level tag and the logger name Default,
            // and the exception starts on the next line.
            Assert.Matches(@"^\d{4}\.\d\d\.\d\d, \d\d:\d\d:\d\d \[INFO \] Default: plain$", lines[0]);
            Assert.EndsWith("[ERROR] Default: failed", lines[1]);
            Assert.StartsWith("System.InvalidOperationException: boom", lines[2]);
        }

        [Fact]
        public void AFailingWriterThrowsLogExceptionUnlessAHandlerTakesIt()
        {
            var failing = new FailingWriter();
            var logger = LoggerFactory.Create().AttachProcessor(LogProcessor.Create().AttachWriter(failing)).Build().GetDefault();
            // Without a handler, the writer's IOException surfaces wrapped in LogException.
            Assert.IsType<IOException>(Assert.Throws<LogException>(() => logger.Info("x")).InnerException);

            var handled = new List<Exception>();
            logger = LoggerFactory.Create().WithExceptionHandler(handled.Add)
                .AttachProcessor(LogProcessor.Create().AttachWriter(failing)).Build().GetDefault();
            // With a handler, Info returns normally and the handler receives the bare IOException.
            logger.Info("x");
            Assert.IsType<IOException>(Assert.Single(handled));
        }

        [Fact]
        public void IncrementingFillsFreeSlotsThenRotates()
        {
            // Files are named prefix + index + ".log", with indices 0 to 2.
            var prefix = Path.Combine(Path.GetTempPath(), "log-" + Guid.NewGuid() + "-");
            try
            {
                // Five writes into three slots: 0, 1, 2 fill the free slots, then 3 and 4 each
                // shift the contents down, leaving 2, 3, 4 in slots 0, 1, 2.
                for (int i = 0; i < 5; i++)
                {
                    using (var writer = new StreamWriter(FileStreamHelper.Incrementing(prefix, 3, ".log")))
                    {
                        writer.Write(i);
                    }
                }

                Assert.Equal("2", File.ReadAllText(prefix + "0.log"));
                Assert.Equal("3", File.ReadAllText(prefix + "1.log"));
                Assert.Equal("4", File.ReadAllText(prefix + "2.log"));
                // A slot count of zero is refused.
                Assert.Throws<ArgumentException>(() => FileStreamHelper.Incrementing(prefix, 0));
            }
            finally
            {
                // Deletes all three possible files even when an assertion failed.
                for (int i = 0; i < 3; i++)
                {
                    File.Delete(prefix + i + ".log");
                }
            }
        }

        [Fact]
        public void SelectorEqualityComparerComparesKeys()
        {
            // Keys are first letters compared ignoring case, so "apple" and "Avocado" are equal
            // and hash alike.
            var comparer = new SelectorEqualityComparer<string, string>(it => it.Substring(0, 1), StringComparer.OrdinalIgnoreCase);
            Assert.True(comparer.Equals("apple", "Avocado"));
            Assert.Equal(comparer.GetHashCode("apple"), comparer.GetHashCode("Avocado"));
            Assert.False(comparer.Equals("apple", "banana"));
        }

        [Fact]
        public void StringUtilsRemoveOneAffix()
        {
            // RemovePrefix removes only one occurrence, so "aab" keeps an 'a'; a missing prefix
            // leaves the string unchanged.
            Assert.Equal("ab", "aab".RemovePrefix("a"));
            Assert.Equal("xyz", "xyz".RemovePrefix("a"));
            Assert.Equal("Foo", "Foo.dll".RemoveSuffix(".dll"));
            Assert.Throws<ArgumentNullException>(() => "a".RemoveSuffix(null));
        }

        [Fact]
        public void VersionsOrderNumericallyAndRefuseBadParts()
        {
            // Parts compare as numbers, so 10 > 9; "1.2" equals "1.2.0" and hashes alike, while
            // "1.2.1" is greater.
            Assert.True(new ToolboxVersion("1.10").CompareTo(new ToolboxVersion("1.9")) > 0);
            Assert.True(new ToolboxVersion("1.2.1").CompareTo(new ToolboxVersion("1.2")) > 0);
            Assert.Equal(new ToolboxVersion("1.2"), new ToolboxVersion("1.2.0"));
            Assert.Equal(new ToolboxVersion("1.2").GetHashCode(), new ToolboxVersion("1.2.0").GetHashCode());
            Assert.Equal("2.0.1", new ToolboxVersion("2.0.1").ToString());
            // An empty part or a negative part throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new ToolboxVersion("1..2"));
            Assert.Throws<ArgumentException>(() => new ToolboxVersion("1.-2"));
        }

        [Fact]
        public void WinCryptoRoundTripsAndRefusesAnotherEntropy()
        {
            // The entropy is extra input to data protection: the same wrapper decrypts its own
            // output, while a wrapper with other entropy fails with a CryptographicException.
            var wrapper = new WinCryptoWrapper(DataProtectionScope.CurrentUser, new byte[] { 1, 2, 3 });
            var encrypted = wrapper.Encrypt("secret");
            Assert.Equal("secret", wrapper.DecryptString(encrypted));
            Assert.ThrowsAny<CryptographicException>(() =>
                new WinCryptoWrapper(DataProtectionScope.CurrentUser, new byte[] { 9 }).DecryptRaw(encrypted));
        }

        /// <summary>
        /// Turns each Pair into a tuple, so whole sequences compare by value.
        /// </summary>
        private static (int, int)[] Pairs(int[] items, PairingStrategy strategy) =>
            items.Pairs(strategy).Select(it => (it.First, it.Second)).ToArray();

        /// <summary>
        /// Every Write throws IOException, driving the logger into its error path.
        /// </summary>
        private sealed class FailingWriter : ILogWriter
        {
            public void Write(LogEvent e) => throw new IOException("disk full");

            public void Flush() { }

            public void Dispose() { }
        }
    }
}
