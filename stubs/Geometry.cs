// Stand-in for the host's geometry assemblies (GeoAPI interfaces and the shared components with
// points, rectangles and the geometry helper, plus the generic path helper), which cannot be had
// here. The geometry work is handed on to NetTopologySuite; shapefiles are read with its Esri reader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NtsShapefile = NetTopologySuite.IO.Esri.Shapefile;

namespace GeoAPI.Geometries
{
    public interface ICoordinate
    {
        double X { get; }
        double Y { get; }
    }

    public interface IGeometry
    {
        double Area { get; }
        double Length { get; }
        ICoordinate[] Coordinates { get; }
        bool Within(IGeometry other);
        IGeometry Intersection(IGeometry other);
        IGeometry Union(IGeometry other);
    }

    public interface IPoint : IGeometry
    {
        double X { get; }
        double Y { get; }
    }

    /// <summary>An IGeometry that hands its work on to a NetTopologySuite geometry.</summary>
    public class GeometryAdapter : IPoint
    {
        private class CoordinateAdapter : ICoordinate
        {
            public CoordinateAdapter(Coordinate coordinate)
            {
                X = coordinate.X;
                Y = coordinate.Y;
            }

            public double X { get; private set; }
            public double Y { get; private set; }
        }

        public GeometryAdapter(Geometry geometry)
        {
            Geometry = geometry;
        }

        public Geometry Geometry { get; private set; }

        public double Area
        {
            get { return Geometry.Area; }
        }

        public double Length
        {
            get { return Geometry.Length; }
        }

        public double X
        {
            get { return Geometry.Coordinate.X; }
        }

        public double Y
        {
            get { return Geometry.Coordinate.Y; }
        }

        public ICoordinate[] Coordinates
        {
            get { return Geometry.Coordinates.Select(c => (ICoordinate)new CoordinateAdapter(c)).ToArray(); }
        }

        public bool Within(IGeometry other)
        {
            return Geometry.Within(Of(other));
        }

        public IGeometry Intersection(IGeometry other)
        {
            return new GeometryAdapter(Geometry.Intersection(Of(other)));
        }

        public IGeometry Union(IGeometry other)
        {
            return new GeometryAdapter(Geometry.Union(Of(other)));
        }

        public static Geometry Of(IGeometry geometry)
        {
            return ((GeometryAdapter)geometry).Geometry;
        }
    }
}

namespace LANNOLOR.Amelia.SharedComponents
{
    public class Point2D
    {
        public Point2D()
        {
        }

        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>A point with a level Z and a measure M (distance along its line).</summary>
    public class PointZM
    {
        public PointZM()
        {
        }

        public PointZM(PointZM other)
        {
            X = other.X;
            Y = other.Y;
            Z = other.Z;
            M = other.M;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double M { get; set; }

        /// <summary>The vertices of a geometry as points; Z is the vertex's Z where it has one.</summary>
        public static List<PointZM> D2ZM(IGeometry geometry)
        {
            return GeometryAdapter.Of(geometry).Coordinates
                .Select(c => new PointZM { X = c.X, Y = c.Y, Z = double.IsNaN(c.Z) ? 0 : c.Z })
                .ToList();
        }

        /// <summary>The points as a plain line.</summary>
        public static IGeometry ZM22D(List<PointZM> points)
        {
            return new GeometryAdapter(new LineString(points.Select(p => new Coordinate(p.X, p.Y)).ToArray()));
        }
    }

    /// <summary>An extent of the map.</summary>
    public class Rectangle
    {
        public Rectangle(double minX, double minY, double maxX, double maxY)
        {
            MinX = minX;
            MinY = minY;
            MaxX = maxX;
            MaxY = maxY;
        }

        public double MinX { get; private set; }
        public double MinY { get; private set; }
        public double MaxX { get; private set; }
        public double MaxY { get; private set; }
    }

    public static class GeoAPIHelper
    {
        /// <summary>The geometries of each shapefile; a name that is no file gives an empty list.</summary>
        public static List<IGeometry>[] readShapes(List<string> files)
        {
            return files.Select(f => File.Exists(f)
                                     ? NtsShapefile.ReadAllGeometries(f).Select(g => (IGeometry)new GeometryAdapter(g)).ToList()
                                     : new List<IGeometry>())
                        .ToArray();
        }

        /// <summary>Every line of a shapefile, multi-lines split into their parts.</summary>
        public static List<IGeometry> readShapeLines(string file)
        {
            var lines = new List<IGeometry>();
            foreach (Geometry geometry in NtsShapefile.ReadAllGeometries(file))
            {
                for (int i = 0; i < geometry.NumGeometries; i++)
                {
                    if (geometry.GetGeometryN(i) is LineString)
                        lines.Add(new GeometryAdapter(geometry.GetGeometryN(i)));
                }
            }
            return lines;
        }

        /// <summary>
        /// Leaves each area to the first layer that holds it: from every layer the area of the
        /// layers before it is cut away. The catchment layer stays whole and cuts nothing.
        /// </summary>
        public static void cutShapes(ref List<IGeometry>[] layers, int catchIndex)
        {
            Geometry taken = null;
            for (int i = 0; i < layers.Length; i++)
            {
                if (i == catchIndex)
                    continue;
                List<Geometry> shapes = layers[i].Select(GeometryAdapter.Of).ToList();
                if (taken != null)
                    shapes = shapes.Select(s => s.Difference(taken)).ToList();
                layers[i] = shapes.Select(s => (IGeometry)new GeometryAdapter(s)).ToList();
                foreach (Geometry shape in shapes)
                    taken = taken == null ? shape : taken.Union(shape);
            }
        }

        /// <summary>
        /// The point at a fraction (0 to 1) of the line's plan length; M is the distance along the
        /// line and Z is interpolated between the vertices.
        /// </summary>
        public static PointZM DistanceToPoint(List<PointZM> line, double fraction)
        {
            double total = 0;
            for (int i = 1; i < line.Count; i++)
                total += Distance(line[i - 1], line[i]);
            double target = total * fraction;
            double walked = 0;
            for (int i = 1; i < line.Count; i++)
            {
                double segment = Distance(line[i - 1], line[i]);
                if (segment > 0 && walked + segment >= target)
                {
                    double t = (target - walked) / segment;
                    return new PointZM
                    {
                        X = line[i - 1].X + t * (line[i].X - line[i - 1].X),
                        Y = line[i - 1].Y + t * (line[i].Y - line[i - 1].Y),
                        Z = line[i - 1].Z + t * (line[i].Z - line[i - 1].Z),
                        M = target
                    };
                }
                walked += segment;
            }
            return new PointZM(line[line.Count - 1]) { M = total };
        }

        public static Point2D GetPointFromWKB(byte[] wkb)
        {
            Coordinate c = new WKBReader().Read(wkb).Coordinate;
            return new Point2D(c.X, c.Y);
        }

        public static List<Point2D> GetLinePointsFromWKB(byte[] wkb)
        {
            return new WKBReader().Read(wkb).Coordinates.Select(c => new Point2D(c.X, c.Y)).ToList();
        }

        /// <summary>The area of the polygon within half the given distance of the node.</summary>
        public static double GetInterSectedTimeArea(IGeometry polygon, IPoint node, double distance)
        {
            return GeometryAdapter.Of(polygon).Intersection(GeometryAdapter.Of(node).Buffer(distance / 2)).Area;
        }

        private static double Distance(PointZM a, PointZM b)
        {
            return Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }
    }
}

namespace LANNOLOR.Generic
{
    public static class PathOp
    {
        /// <summary>A file name, prefix plus a number plus extension, that is free in the folder.</summary>
        public static string MakeTempFileName(string dir, string prefix, string ext)
        {
            for (int i = 1; ; i++)
            {
                string name = prefix + i + ext;
                if (!File.Exists(Path.Combine(dir, name)))
                    return name;
            }
        }
    }
}
