// Stand-in for Esri's FileGDB .NET API: a row's geometry, read from GDAL's geometry into the
// shape buffer classes. The buffer bytes hold only the shape type, as a little-endian integer.
using System;
using System.Collections.Generic;

namespace Esri.FileGDB
{
    public class Point
    {
        public double x;
        public double y;
    }

    public class ShapeBuffer
    {
        public byte[] shapeBuffer;

        internal static ShapeBuffer Read(IntPtr geometry)
        {
            if (geometry == IntPtr.Zero)
            {
                // Shape type 0: a row without a shape.
                return new ShapeBuffer { shapeBuffer = new byte[4] };
            }
            List<Point> points = new List<Point>();
            List<double> zs = new List<double>();
            List<int> parts = new List<int>();
            ReadParts(geometry, points, zs, parts);
            bool hasZ = Gdal.OGR_G_Is3D(geometry) != 0;
            // A two-dimensional shape has no Zs.
            double[] zArray = hasZ ? zs.ToArray() : null;
            ShapeBuffer shape;
            int shapeType;
            // GDAL's flat geometry types: 1 point, 2 line string, 3 polygon, 4 multipoint,
            // 5 multi line string, 6 multipolygon.
            switch (Gdal.OGR_GT_Flatten(Gdal.OGR_G_GetGeometryType(geometry)))
            {
                case 1:
                    shape = new PointShapeBuffer { point = points[0], Z = zs[0] };
                    shapeType = hasZ ? 9 : 1;
                    break;
                case 4:
                    shape = new MultiPointShapeBuffer { NumPoints = points.Count, Points = points.ToArray(), Zs = zArray };
                    shapeType = hasZ ? 20 : 8;
                    break;
                case 2:
                case 5:
                    shape = new MultiPartShapeBuffer { Points = points.ToArray(), Parts = parts.ToArray(), Zs = zArray };
                    shapeType = hasZ ? 10 : 3;
                    break;
                case 3:
                case 6:
                    shape = new MultiPartShapeBuffer { Points = points.ToArray(), Parts = parts.ToArray(), Zs = zArray };
                    shapeType = hasZ ? 19 : 5;
                    break;
                default:
                    throw new NotSupportedException("Geometry type " + Gdal.OGR_G_GetGeometryType(geometry) + " has no shape buffer here");
            }
            shape.shapeBuffer = BitConverter.GetBytes(shapeType);
            return shape;
        }

        // Adds the vertices of each line string or ring of a geometry as one part.
        private static void ReadParts(IntPtr geometry, List<Point> points, List<double> zs, List<int> parts)
        {
            int count = Gdal.OGR_G_GetGeometryCount(geometry);
            for (int i = 0; i < count; i++)
            {
                ReadParts(Gdal.OGR_G_GetGeometryRef(geometry, i), points, zs, parts);
            }
            if (count == 0)
            {
                parts.Add(points.Count);
                for (int i = 0; i < Gdal.OGR_G_GetPointCount(geometry); i++)
                {
                    points.Add(new Point { x = Gdal.OGR_G_GetX(geometry, i), y = Gdal.OGR_G_GetY(geometry, i) });
                    zs.Add(Gdal.OGR_G_GetZ(geometry, i));
                }
            }
        }
    }

    public class PointShapeBuffer : ShapeBuffer
    {
        public Point point;
        public double Z;
    }

    public class MultiPartShapeBuffer : ShapeBuffer
    {
        public Point[] Points;
        public int[] Parts;
        public double[] Zs;
    }

    public class MultiPointShapeBuffer : ShapeBuffer
    {
        public int NumPoints;
        public Point[] Points;
        public double[] Zs;
    }
}
