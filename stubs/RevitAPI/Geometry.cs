// Stand-in for Revit's RevitAPI.dll: points, lines, planes, locations, walls, MEP curves and
// connectors, with real vector arithmetic. Not Revit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        /// <summary>Revit's short-curve tolerance, in feet.</summary>
        internal const double Tolerance = 1e-9;

        public static readonly XYZ Zero = new XYZ(0, 0, 0);

        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public double GetLength() => Math.Sqrt(DotProduct(this));

        public XYZ Normalize() => this / GetLength();

        public double DotProduct(XYZ other) => X * other.X + Y * other.Y + Z * other.Z;

        public double DistanceTo(XYZ other) => (this - other).GetLength();

        public bool IsAlmostEqualTo(XYZ other) => DistanceTo(other) <= Tolerance;

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);

        public static XYZ operator *(XYZ a, double k) => new XYZ(a.X * k, a.Y * k, a.Z * k);

        public static XYZ operator /(XYZ a, double k) => new XYZ(a.X / k, a.Y / k, a.Z / k);

        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public class Transform
    {
        public static Transform Identity => new Transform();
    }

    public class IntersectionResult
    {
        internal IntersectionResult(double distance) { Distance = distance; }

        public double Distance { get; }
    }

    public abstract class GeometryObject
    {
    }

    public abstract class Curve : GeometryObject
    {
        public abstract bool IsBound { get; }

        public abstract XYZ GetEndPoint(int index);
    }

    public class Line : Curve
    {
        private readonly XYZ origin;
        private readonly XYZ end;

        private Line(XYZ origin, XYZ end, XYZ direction)
        {
            this.origin = origin;
            this.end = end;
            Direction = direction;
        }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1.IsAlmostEqualTo(endpoint2))
            {
                throw new ArgumentException("Curve length is too small");
            }

            return new Line(endpoint1, endpoint2, (endpoint2 - endpoint1).Normalize());
        }

        public static Line CreateUnbound(XYZ origin, XYZ direction) => new Line(origin, null, direction.Normalize());

        public XYZ Direction { get; }

        public XYZ Origin => origin;

        public override bool IsBound => end != null;

        /// <summary>An unbound line has no end points and throws, as in Revit.</summary>
        public override XYZ GetEndPoint(int index)
        {
            if (!IsBound)
            {
                throw new InvalidOperationException("The curve is unbound");
            }

            switch (index)
            {
                case 0:
                    return origin;
                case 1:
                    return end;
                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        /// <summary>The nearest point of the line (of its bounded part when bound).</summary>
        public IntersectionResult Project(XYZ point)
        {
            double t = (point - origin).DotProduct(Direction);
            if (IsBound)
            {
                t = Math.Max(0, Math.Min(t, end.DistanceTo(origin)));
            }

            var nearest = origin + Direction * t;
            return new IntersectionResult(nearest.DistanceTo(point));
        }
    }

    public class Plane
    {
        private Plane(XYZ normal, XYZ origin)
        {
            Normal = normal.Normalize();
            Origin = origin;
        }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) => new Plane(normal, origin);

        public XYZ Normal { get; }

        public XYZ Origin { get; }

        internal bool Contains(XYZ point) => Math.Abs((point - Origin).DotProduct(Normal)) <= XYZ.Tolerance;
    }

    public class SketchPlane : Element
    {
        private readonly Plane plane;

        private SketchPlane(Document document, Plane plane) : base(document) { this.plane = plane; }

        public static SketchPlane Create(Document document, Plane plane) => new SketchPlane(document, plane);

        public Plane GetPlane() => plane;
    }

    public abstract class CurveElement : Element
    {
        protected CurveElement(Document document, Curve curve, SketchPlane sketchPlane) : base(document)
        {
            GeometryCurve = curve;
            SketchPlane = sketchPlane;
            Location = new LocationCurve(this, curve);
        }

        public Curve GeometryCurve { get; }

        public SketchPlane SketchPlane { get; }
    }

    public class ModelCurve : CurveElement
    {
        internal ModelCurve(Document document, Curve curve, SketchPlane sketchPlane) : base(document, curve, sketchPlane) { }

        public override Category Category => new Category(BuiltInCategory.OST_Lines);
    }

    public abstract class Location
    {
    }

    public class LocationPoint : Location
    {
        internal LocationPoint(XYZ point) { Point = point; }

        public XYZ Point { get; }
    }

    public class LocationCurve : Location
    {
        private readonly Element owner;

        internal LocationCurve(Element owner, Curve curve)
        {
            this.owner = owner;
            Curve = curve;
        }

        public Curve Curve { get; }

        /// <summary>The other walls of the document with an end point at this end (0 or 1).</summary>
        public ElementArray get_ElementsAtJoin(int end)
        {
            var point = Curve.GetEndPoint(end);
            return new ElementArray(owner.Document.Elements.OfType<Wall>().Where(it => it != owner &&
                ((LocationCurve) it.Location).Curve is Curve curve &&
                (curve.GetEndPoint(0).IsAlmostEqualTo(point) || curve.GetEndPoint(1).IsAlmostEqualTo(point))));
        }
    }

    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Lines = -2000051,
        OST_GenericModel = -2000151,
        OST_MechanicalEquipment = -2001140,
        OST_DuctCurves = -2008000,
        OST_PipeCurves = -2008044,
        OST_PipeFitting = -2008049,
        OST_PipeAccessory = -2008055
    }

    public class Wall : Element
    {
        private Wall(Document document, Curve curve) : base(document) { Location = new LocationCurve(this, curve); }

        public static Wall Create(Document document, Curve curve) => new Wall(document, curve);

        public override Category Category => new Category(BuiltInCategory.OST_Walls);

        protected override GeometryElement GetGeometry() => new GeometryElement(new Solid(6));
    }

    public class Options
    {
        public bool ComputeReferences { get; set; }
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> objects;

        public GeometryElement(params GeometryObject[] objects) { this.objects = objects.ToList(); }

        public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GeometryInstance : GeometryObject
    {
        private readonly GeometryElement symbolGeometry;

        public GeometryInstance(GeometryElement symbolGeometry) { this.symbolGeometry = symbolGeometry; }

        public GeometryElement GetInstanceGeometry() => symbolGeometry;
    }

    public class Face : GeometryObject
    {
    }

    public class FaceArray : IEnumerable
    {
        private readonly List<Face> faces;

        internal FaceArray(IEnumerable<Face> faces) { this.faces = faces.ToList(); }

        public IEnumerator GetEnumerator() => faces.GetEnumerator();
    }

    public class Solid : GeometryObject
    {
        public Solid(int faceCount) { Faces = new FaceArray(Enumerable.Range(0, faceCount).Select(it => new Face())); }

        public FaceArray Faces { get; }
    }

    public enum ConnectorType { Invalid = 0, End = 1, Curve = 2, Physical = 19, Logical = 128, Reference = 256 }

    public class Connector
    {
        private readonly List<Connector> refs = new List<Connector>();

        internal Connector(Element owner, ConnectorType type, XYZ origin)
        {
            Owner = owner;
            ConnectorType = type;
            Origin = origin;
        }

        public Element Owner { get; }

        public ConnectorType ConnectorType { get; }

        public XYZ Origin { get; }

        public bool IsConnected => refs.Count > 0;

        /// <summary>The connectors joined to this one.</summary>
        public ConnectorSet AllRefs => new ConnectorSet(refs);

        public void ConnectTo(Connector other)
        {
            Owner.Document.Modify(() =>
            {
                refs.Remove(other);
                other.refs.Remove(this);
            });
            refs.Add(other);
            other.refs.Add(this);
        }
    }

    public class ConnectorSet : IEnumerable
    {
        private readonly List<Connector> connectors;

        internal ConnectorSet(IEnumerable<Connector> connectors) { this.connectors = connectors.ToList(); }

        public IEnumerator GetEnumerator() => connectors.GetEnumerator();
    }

    public class ConnectorManager
    {
        private readonly List<Connector> connectors;

        internal ConnectorManager(Element owner, IEnumerable<(ConnectorType type, XYZ origin)> connectors)
        {
            Owner = owner;
            this.connectors = connectors.Select(it => new Connector(owner, it.type, it.origin)).ToList();
        }

        public Element Owner { get; }

        public ConnectorSet Connectors => new ConnectorSet(connectors);
    }

    public class MEPModel
    {
        internal MEPModel(Element owner, IEnumerable<(ConnectorType, XYZ)> connectors)
        {
            ConnectorManager = new ConnectorManager(owner, connectors);
        }

        public ConnectorManager ConnectorManager { get; }
    }

    /// <summary>A straight MEP curve with an End connector at each end.</summary>
    public abstract class MEPCurve : Element
    {
        protected MEPCurve(Document document, XYZ start, XYZ end) : base(document)
        {
            Location = new LocationCurve(this, Line.CreateBound(start, end));
            ConnectorManager = new ConnectorManager(this, new[] { (ConnectorType.End, start), (ConnectorType.End, end) });
        }

        public ConnectorManager ConnectorManager { get; }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Duct : MEPCurve
    {
        public Duct(Document document, XYZ start, XYZ end) : base(document, start, end) { }

        public override Category Category => new Category(BuiltInCategory.OST_DuctCurves);
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public class Conduit : MEPCurve
    {
        public Conduit(Document document, XYZ start, XYZ end) : base(document, start, end) { }
    }
}
