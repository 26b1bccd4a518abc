/*
 * Exercises the TaldaTor.Toolbox.Revit extensions on a new metric project: connector queries, wall
 * joins, geometry and element helpers, equality comparers and DebugUtils.DrawLine. Change wraps a
 * model edit in a started and committed transaction. Valve writes a temporary family file and
 * places one instance of it inside such a transaction. Tests then read back through the
 * extensions, checking values, object identity, and the exceptions thrown on null, unbound or
 * connector-less input.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using TaldaTor.Toolbox.Revit;
using Xunit;

namespace AddIn.Tests
{
    public class ToolboxRevitTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test starts with an empty project.
        /// </summary>
        private readonly Document document = new Application().NewProjectDocument(UnitSystem.Metric);

        /// <summary>
        /// Runs block between Start and Commit and returns its result; tests that need no value
        /// return 0. If block throws, Commit is skipped and the using disposes the open
        /// transaction.
        /// </summary>
        private T Change<T>(Func<T> block)
        {
            using (var transaction = new Transaction(document, "test"))
            {
                transaction.Start();
                var result = block();
                transaction.Commit();
                return result;
            }
        }

        /// <summary>An instance of a family with an End connector at its point and a Logical one beside it.</summary>
        private FamilyInstance Valve(XYZ point)
        {
            // A GUID per call, so two valves in one test load from distinct files.
            var path = Path.Combine(Path.GetTempPath(), "Valve-" + Guid.NewGuid() + ".rfa");
            // Faces='4' gives the family the four faces ElementAndGeometryHelpers counts; the
            // Logical connector lies at X=1, beside the End one.
            File.WriteAllText(path, "<Family Category='OST_PipeAccessory' Faces='4'><Type Name='DN20'/>" +
                "<Connector Type='End'/><Connector Type='Logical' X='1'/></Family>");
            return Change(() =>
            {
                document.LoadFamily(path, null, out var family);
                // The family has the single type DN20, so Single finds it; an inactive symbol
                // cannot be placed, hence Activate first.
                var symbol = (FamilySymbol) document.GetElement(family.GetFamilySymbolIds().Single());
                symbol.Activate();
                return document.Create.NewFamilyInstance(point, symbol, StructuralType.NonStructural);
            });
        }

        [Fact]
        public void ConnectorsByStatusAndKindAndTheElementsBehindThem()
        {
            // The pipe runs from the origin to (10,0,0), where the valve is placed.
            var pipe = Change(() => new Pipe(document, new XYZ(0, 0, 0), new XYZ(10, 0, 0)));
            var valve = Valve(new XYZ(10, 0, 0));
            // (9,0,0) is 1 from the end at 10 and 9 from the end at 0, so this picks the far end.
            var end = pipe.GetConnectors().FindNearestConnector(new XYZ(9, 0, 0));
            // The valve has one physical connector, because its Logical connector does not count
            // as physical.
            Change(() => { end.ConnectTo(valve.GetPhysicalConnectors().Single()); return 0; });

            Assert.Equal(2, pipe.GetConnectors().Count);
            // After connecting, the far end is Closed and the end at the origin stays Open.
            Assert.Same(end, pipe.GetConnectors(ConnectorStatus.Closed).Single());
            Assert.Equal(new XYZ(0, 0, 0).X, pipe.GetConnectors(ConnectorStatus.Open).Single().Origin.X);
            Assert.Equal(ConnectorType.Logical, valve.GetLogicalConnectors().Single().ConnectorType);
            // The logical connector was never connected, so none is Closed.
            Assert.Empty(valve.GetLogicalConnectors(ConnectorStatus.Closed));
            // The link is found from both sides: pipe to valve and valve to pipe.
            Assert.Same(valve, pipe.GetConnectedElements().Single());
            Assert.Same(pipe, valve.GetConnectedElements().Single());
        }

        [Fact]
        public void ConnectorQueriesRefuseWhatHasNone()
        {
            var wall = Change(() => Wall.Create(document, Line.CreateBound(XYZ.Zero, new XYZ(5, 0, 0))));

            // A wall has no connectors, and the query throws instead of returning an empty set.
            Assert.Throws<InvalidOperationException>(() => wall.GetConnectors());
            Assert.Throws<ArgumentNullException>(() => ((Element) null).GetPhysicalConnectors());
            // FindNearestConnector throws on an empty set, while the OrNull variant returns null.
            Assert.Throws<InvalidOperationException>(() => new Connector[0].FindNearestConnector(XYZ.Zero));
            Assert.Null(new Connector[0].FindNearestConnectorOrNull(XYZ.Zero));
        }

        [Fact]
        public void AWallIsConnectedToTheWallsJoinedAtItsEnds()
        {
            // Wall 0 meets wall 1 at (5,0,0) and wall 2 at the origin; walls 1 and 2 do not touch,
            // and wall 3 stands apart from all of them.
            var walls = Change(() => new[]
            {
                Wall.Create(document, Line.CreateBound(XYZ.Zero, new XYZ(5, 0, 0))),
                Wall.Create(document, Line.CreateBound(new XYZ(5, 0, 0), new XYZ(5, 5, 0))),
                Wall.Create(document, Line.CreateBound(new XYZ(0, 5, 0), XYZ.Zero)),
                Wall.Create(document, Line.CreateBound(new XYZ(9, 9, 0), new XYZ(9, 20, 0)))
            });

            // Ids are sorted, so the order in which joins are found does not matter.
            Assert.Equal(new[] { walls[1].Id, walls[2].Id }, walls[0].GetConnectedElements().Select(it => it.Id).OrderBy(it => it.IntegerValue));
            Assert.Empty(walls[3].GetConnectedElements());
        }

        [Fact]
        public void ElementAndGeometryHelpers()
        {
            var line = Line.CreateBound(new XYZ(1, 2, 3), new XYZ(4, 5, 6));
            // The out values are the very objects GetStart and GetEnd return, checked by identity.
            line.GetBothEnds(out var start, out var end);
            Assert.Same(line.GetStart(), start);
            Assert.Same(line.GetEnd(), end);
            // An unbound line has no ends, so GetStart throws.
            Assert.Throws<InvalidOperationException>(() => Line.CreateUnbound(XYZ.Zero, new XYZ(1, 0, 0)).GetStart());
            Assert.Throws<ArgumentNullException>(() => ((Curve) null).GetEnd());

            var wall = Change(() => Wall.Create(document, line));
            var valve = Valve(new XYZ(7, 8, 9));
            // A wall built on a line returns that same line object; AsPoint on the wall throws
            // InvalidCastException because a wall's location is a curve.
            Assert.Same(line, wall.AsLine());
            Assert.Equal(8, valve.AsPoint().Y);
            Assert.Throws<InvalidCastException>(() => wall.AsPoint());
            Assert.True(wall.IsOfCategory(BuiltInCategory.OST_Walls));
            Assert.True(valve.IsOfCategory(BuiltInCategory.OST_PipeAccessory));
            Assert.False(valve.IsOfCategory(BuiltInCategory.OST_Walls));

            // A straight wall is a box with six faces; the valve has the four declared in its
            // family file.
            Assert.Equal(6, wall.GetFaces().Count);
            Assert.Equal(4, valve.GetFaces().Count);

            var point = new XYZ(1, 2, 3);
            // Clone gives a new object with equal coordinates, and the SetX, SetY, SetZ calls
            // chain into the point (7,8,9).
            Assert.NotSame(point, point.Clone());
            Assert.True(point.Clone().IsAlmostEqualTo(point));
            Assert.True(point.SetX(7).SetY(8).SetZ(9).IsAlmostEqualTo(new XYZ(7, 8, 9)));
        }

        [Fact]
        public void EqualityComparers()
        {
            var walls = Change(() => new[] { Wall.Create(document, Line.CreateBound(XYZ.Zero, new XYZ(1, 0, 0))), Wall.Create(document, Line.CreateBound(XYZ.Zero, new XYZ(0, 1, 0))) });
            // An element equals itself fetched again by its Id, and differs from another wall and
            // from null.
            Assert.True(ElementEqualityComparer.Instance.Equals(walls[0], document.GetElement(walls[0].Id)));
            Assert.False(ElementEqualityComparer.Instance.Equals(walls[0], walls[1]));
            Assert.False(ElementEqualityComparer.Instance.Equals(walls[0], null));

            var a = new XYZ(0, 0, 0);
            var b = new XYZ(3, 4, 0);
            var forward = Line.CreateBound(a, b);
            var backward = Line.CreateBound(b, a);
            // Directional needs the same start and end in order; NonDirectional also accepts the
            // reversed line and must hash it alike, or a hash set would keep both as distinct
            // lines.
            Assert.True(LineEqualityComparer.Directional.Equals(forward, Line.CreateBound(a, b)));
            Assert.False(LineEqualityComparer.Directional.Equals(forward, backward));
            Assert.True(LineEqualityComparer.NonDirectional.Equals(forward, backward));
            Assert.Equal(LineEqualityComparer.NonDirectional.GetHashCode(forward), LineEqualityComparer.NonDirectional.GetHashCode(backward));

            // One unbound line runs along +X through the origin and the other along −X through
            // (5,0,0); both lie on the same infinite line, so only NonDirectional equates them,
            // and neither equals the bound forward line.
            var unbound = Line.CreateUnbound(a, new XYZ(1, 0, 0));
            var shifted = Line.CreateUnbound(new XYZ(5, 0, 0), new XYZ(-1, 0, 0));
            Assert.False(LineEqualityComparer.Directional.Equals(unbound, shifted));
            Assert.True(LineEqualityComparer.NonDirectional.Equals(unbound, shifted));
            Assert.False(LineEqualityComparer.NonDirectional.Equals(unbound, forward));

            // A difference of 1e-10 in one coordinate still counts as equal.
            Assert.True(XYZEqualityComparer.Instance.Equals(a, new XYZ(1e-10, 0, 0)));
            Assert.False(XYZEqualityComparer.Instance.Equals(a, b));
            // Equal points whose coordinates lie on either side of a hash step still hash alike.
            var below = new XYZ(1.0 / 29 - 1e-11, 0, 0);
            var above = new XYZ(1.0 / 29 + 1e-11, 0, 0);
            Assert.True(XYZEqualityComparer.Instance.Equals(below, above));
            Assert.Equal(XYZEqualityComparer.Instance.GetHashCode(below), XYZEqualityComparer.Instance.GetHashCode(above));
        }

        [Theory]
        [InlineData(5, 0, 0)]
        [InlineData(3, 4, 5)]
        public void DrawLineLeavesAModelCurveInItsSketchPlane(double x, double y, double z)
        {
            var start = new XYZ(1, 1, 1);
            // The line runs from (1,1,1) by (x,y,z); the second case is slanted to every axis.
            var line = Change(() => DebugUtils.DrawLine(document, start, start + new XYZ(x, y, z)));

            // Exactly one model curve results, and it holds the very Line that DrawLine returned,
            // in one sketch plane.
            var curve = new FilteredElementCollector(document).Typed<ModelCurve>().Single();
            Assert.Same(line, curve.GeometryCurve);
            Assert.Single(new FilteredElementCollector(document).OfClass<SketchPlane>());
        }

        [Fact]
        public void DrawLineRefusals()
        {
            // A null document throws ArgumentNullException, an unbound line throws
            // ArgumentException even inside a transaction, and any draw outside a transaction is
            // refused by the API.
            Assert.Throws<ArgumentNullException>(() => DebugUtils.DrawLine(null, XYZ.Zero, new XYZ(1, 0, 0)));
            Assert.Throws<ArgumentException>(() => Change(() => { DebugUtils.DrawLine(document, Line.CreateUnbound(XYZ.Zero, new XYZ(1, 0, 0))); return 0; }));
            Assert.Throws<Autodesk.Revit.Exceptions.ModificationOutsideTransactionException>(() => DebugUtils.DrawLine(document, XYZ.Zero, new XYZ(1, 0, 0)));
            // None of the refused calls left a sketch plane behind.
            Assert.Empty(new FilteredElementCollector(document).OfClass<SketchPlane>());
        }
    }
}
