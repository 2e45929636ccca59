namespace EpNet.GeometryHelpers
{
    /// <summary>
    /// A point in space; a class, so a point taken from a list can be moved in place.
    /// </summary>
    public class Point3D
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Dot product of the point's position vector with a vector.
        /// </summary>
        public static double operator *(Point3D point, Vector3D vector) => point.X * vector.X + point.Y * vector.Y + point.Z * vector.Z;
    }
}
