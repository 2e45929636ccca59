using System;

namespace EpNet.GeometryHelpers
{
    public class Vector3D
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Vector3D() { }

        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// The vector from one point to another.
        /// </summary>
        public Vector3D(Point3D from, Point3D to) : this(to.X - from.X, to.Y - from.Y, to.Z - from.Z) { }

        /// <summary>
        /// The position vector of a point.
        /// </summary>
        public Vector3D(Point3D point) : this(point.X, point.Y, point.Z) { }

        /// <summary>
        /// Unit normal of the plane through three points, by the right-hand rule (p1→p2 × p2→p3);
        /// null when the points are in line.
        /// </summary>
        public static Vector3D CreateFromPerpendicularTo3Points(Point3D p1, Point3D p2, Point3D p3)
        {
            var normal = new Vector3D();
            normal.CrossProduct(new Vector3D(p1, p2), new Vector3D(p2, p3));
            if (normal.Length < 1e-9)
                return null;
            normal.Normalize();
            return normal;
        }

        private double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public void CrossProduct(Vector3D a, Vector3D b)
        {
            var x = a.Y * b.Z - a.Z * b.Y;
            var y = a.Z * b.X - a.X * b.Z;
            var z = a.X * b.Y - a.Y * b.X;
            X = x;
            Y = y;
            Z = z;
        }

        public void NormalizedCrossProduct(Vector3D a, Vector3D b)
        {
            CrossProduct(a, b);
            Normalize();
        }

        /// <summary>
        /// A zero vector stays zero.
        /// </summary>
        public void Normalize()
        {
            var length = Length;
            if (length == 0)
                return;
            X /= length;
            Y /= length;
            Z /= length;
        }

        public static double operator *(Vector3D a, Vector3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Vector3D operator *(Vector3D a, double factor) => new Vector3D(a.X * factor, a.Y * factor, a.Z * factor);

        public static Vector3D operator +(Vector3D a, Vector3D b) => new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    }
}
