/*
 * Creates an empty metric project and, inside one transaction, builds two pipes that meet at (10,
 * 0, 0), joins their connectors at that point, prints the first pipe's open-end count and its one
 * neighbour, and draws a debug line between the far ends. After the commit, it collects the
 * document's pipes and checks that each one is a pipe curve.
 */
using System;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using TaldaTor.Toolbox.Revit;

// A short tour of TaldaTor.Toolbox.Revit on the Revit stand-in: two joined pipes, their
// connectors and neighbours, and a debug line drawn between their far ends.
internal static class Program
{
    private static void Main()
    {
        var document = new Application().NewProjectDocument(UnitSystem.Metric);
        using (var transaction = new Transaction(document, "Example"))
        {
            transaction.Start();
            var first = new Pipe(document, XYZ.Zero, new XYZ(10, 0, 0));
            var second = new Pipe(document, new XYZ(10, 0, 0), new XYZ(10, 5, 0));
            var joint = new XYZ(10, 0, 0);
            first.GetConnectors().FindNearestConnector(joint).ConnectTo(second.GetConnectors().FindNearestConnector(joint));

            Console.WriteLine($"Open ends of the first pipe: {first.GetConnectors(ConnectorStatus.Open).Count}");
            Console.WriteLine($"Connected to the first pipe: element {first.GetConnectedElements().Single().Id}");

            // The pipes were built from (0, 0, 0) and to (10, 5, 0), so the printed length comes
            // from the Length extension below, which takes the distance between the end points:
            // √(10² + 5²) ≈ 11.18.
            var line = DebugUtils.DrawLine(document, first.AsLine().GetStart(), second.AsLine().GetEnd());
            Console.WriteLine($"Debug line from {line.GetStart()} to {line.GetEnd()}, {line.Length():0.##} ft");
            transaction.Commit();
        }

        var pipes = new FilteredElementCollector(document).Typed<Pipe>().ToList();
        Console.WriteLine($"Pipes in the document: {pipes.Count}, all pipe curves: {pipes.All(it => it.IsOfCategory(BuiltInCategory.OST_PipeCurves))}");
    }

    private static double Length(this Line line) => line.GetStart().DistanceTo(line.GetEnd());
}
