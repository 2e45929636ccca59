using EpNet.GeometryHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using EpNet.Helpers;

namespace EpNet.Helpers
{
    /// <summary>
    /// Provides an accurate calculation of the orientation, area, height and width of a window, wall or roof, 
    /// as defined by a set of points with x,y and z coordinates.
    /// </summary>
    public class Geometry
    {
        /// <summary>
        /// The geometry's face azimuth (Referred to North axis).
        /// </summary>
        public double Azimuth;

        /// <summary>
        /// The geometry's tilt to the horizontal axis.
        /// </summary>
        public double Tilt;

        /// <summary>
        /// Unit normal of the face, taken from the first three consecutive corners that are not in
        /// line; set once by calculateGeometry.
        /// </summary>
        private Vector3D normal;
        private List<Point3D> pointList3D;
        /// <summary>
        /// Corners projected onto the face's own plane; only X and Y carry data and Z is always 0.
        /// Same order and count as PointList3D.
        /// </summary>
        private List<Point3D> pointList2D;

        /// <summary>
        /// Gets or sets the geometry's normal vector.
        /// </summary>
        public Vector3D Normal { get => normal; set => normal = value; }

        /// <summary>
        /// Gets or sets the geometry's 3D-coordinates points.
        /// </summary>
        public List<Point3D> PointList3D { get => pointList3D; set => pointList3D = value; }

        /// <summary>
        /// Gets or sets the geometry's analog 2D-coordinates points.
        /// </summary>
        public List<Point3D> PointList2D { get => pointList2D; set => pointList2D = value; }

        /// <summary>
        /// Creates a new instance of Geometry
        /// </summary>
        /// <param name="PointList3D">The 3D-coordinates point list</param>
        public Geometry(List<Point3D> PointList3D)
        {
            this.PointList3D = PointList3D;
            this.PointList2D = new List<Point3D>();

            // Must run in the constructor: Perimeter, Area, Width and Height all read PointList2D,
            // which is empty until this fills it.
            calculateGeometry();
        }

        private Point3D get2Dequivalent(Point3D point, Vector3D i, Vector3D j)
        {
            // Dot products with the in-plane unit axes i and j give the point's coordinates within
            // the face plane.
            return new Point3D(point * i, point * j, 0);
        }

        //Calculates the Azimuth and Tilt of the geometry and calculates the equivalente 2D-coordinates points in the plane
        private void calculateGeometry()
        {
            Vector3D i = new Vector3D();
            Vector3D j = new Vector3D();
            Vector3D line = new Vector3D(0, 0, 1);

            // Closing the ring by repeating the first corner lets the triangle search wrap round
            // to the start.
            var ptsList = PointList3D.ToList();
            ptsList.Add(PointList3D[0]);

            Vector3D normalTriangulo = new Vector3D(0, 0, 1);

            // Takes the first non-degenerate triple of consecutive corners; if every triple is
            // collinear the normal stays (0,0,1).
            for (int n = 0; n < ptsList.Count - 2; n++)
            {
                Vector3D triangleNormal = Vector3D.CreateFromPerpendicularTo3Points(ptsList[n], ptsList[n + 1], ptsList[n + 2]);
                if (triangleNormal != null)
                {
                    normalTriangulo = triangleNormal;
                    break;
                }
            }

            // i is horizontal and lies in the face plane, so width is measured along the ground.
            // For a horizontal face the cross product is zero, which is why that case is replaced
            // below.
            i.NormalizedCrossProduct(line, normalTriangulo);

            bool sameZcoordinate = true;
            // A face is treated as horizontal when each pair of neighbouring corners differs in Z
            // by at most 0.01.
            for (int k = 0; k <= PointList3D.Count - 2; k++)
            {
                if (Math.Abs(PointList3D[k].Z - PointList3D[k + 1].Z) > 0.01)
                {
                    sameZcoordinate = false;
                }
            }

            if (sameZcoordinate == true)
            {
                i = new Vector3D(1, 0, 0);
                j = new Vector3D(0, 1, 0);
                normalTriangulo = new Vector3D(0, 0, 1);
                Tilt = 0;
                // Horizontal faces get fixed values (tilt 0, azimuth 180) and use plain X and Y as
                // the 2D coordinates.
                Azimuth = 180;

                foreach (Point3D p in PointList3D)
                {
                    PointList2D.Add(new Point3D(p.X, p.Y, 0));
                }
            }
            else
            {
                Vector3D normalProj = new Vector3D(normalTriangulo.X, normalTriangulo.Y, 0);
                normalProj.Normalize();

                // Tilt is the angle between the normal and vertical: a wall with normal (0,-1,0)
                // gives acos(0) = 90 degrees.
                Tilt = Math.Acos(normalTriangulo.Z) * 180 / Math.PI;
                // Azimuth is measured from +Y (North). acos only spans 0 to 180, so a normal
                // pointing to -X is mirrored below; for example, normal (-1,0,0) gives 90 and then
                // 270.
                Azimuth = Math.Acos(normalProj.Y) * 180 / Math.PI;

                if (normalProj.X < 0)
                {
                    Azimuth = 360 - Azimuth;
                }

                // j is normal x i, an in-plane axis perpendicular to i; on a wall it points
                // upward, so the 2D Y is height.
                j.CrossProduct(normalTriangulo, i);

                foreach (Point3D p in PointList3D)
                {
                    PointList2D.Add(get2Dequivalent(p, i, j));
                }
            }
            Normal = normalTriangulo;
        }

        /// <summary>
        /// Computes the perimeter of the geometry face. Units are given by the 3D-coordinated points.
        /// </summary>
        public double Perimeter()
        {
            int count = PointList2D.Count - 1;
            // The closing edge from the last corner back to the first is added first, so the loop
            // needs no wrap-around.
            double result = Math.Sqrt(Math.Pow(PointList2D[0].X - PointList2D[count].X, 2) + Math.Pow(PointList2D[0].Y - PointList2D[count].Y, 2));

            for (int i = 1; i <= count; i++)
                result += Math.Sqrt(Math.Pow(PointList2D[i].X - PointList2D[i - 1].X, 2) + Math.Pow(PointList2D[i].Y - PointList2D[i - 1].Y, 2));

            return result;
        }

        /// <summary>
        /// Computes the area of the geometry face. Units are given by the 3D-coordinated points.
        /// </summary>
        public double Area()
        {
            List<Point3D> polygon = new List<Point3D>();
            double result = 0;
            int i;

            for (i = 0; i <= PointList2D.Count - 1; i++)
                polygon.Add(PointList2D[i]);

            // Appending the first two corners again means every original vertex has both
            // neighbours in the shoelace sum below.
            polygon.Add(PointList2D[0]);
            polygon.Add(PointList2D[1]);

            for (i = 1; i <= polygon.Count - 2; i++)
            {
                int up = i + 1;
                int down = i - 1;
                result = result + polygon[i].X * (polygon[up].Y - polygon[down].Y);
            }
            // The absolute value makes the area independent of corner winding. The result is
            // rounded to 4 decimals.
            return Math.Round(Math.Abs(result / 2), 4);
        }

        /// <summary>
        /// Computes the width of the geometry face. Units are given by the 3D-coordinated points.
        /// </summary>
        public double Width()
        {
            return PointList2D.Max(a => a.X) - PointList2D.Min(a => a.X);
        }

        /// <summary>
        /// Computes the height of the geometry face. Units are given by the 3D-coordinated points.
        /// </summary>
        public double Height()
        {
            return PointList2D.Max(a => a.Y) - PointList2D.Min(a => a.Y);
        }

        private Point3D RecursivePointList(List<Point3D> pointList, int i)
        {
            if (i < 0)
            {
                // Wraps the index around the ring, so -1 becomes the last corner and Count becomes
                // 0.
                return RecursivePointList(pointList, PointList3D.Count + i);
            }
            if (i > PointList2D.Count - 1)
            {
                return RecursivePointList(pointList, (i - PointList3D.Count));
            }
            else
            {
                return pointList[i];
            }
        }

        /// <summary>
        /// Given a rectangular shape, returns the list of 3D-coordinated points with a dispacement given by the lentgh of the shortest side. Works only with rectangular shapes.
        /// Adjusted to compute windows heaphs.
        /// </summary>
        public List<Point3D> getTop(double fraction = 0.3, double displacement = 0)
        {
            // The fraction is inverted so that each moved corner keeps this share of its edge,
            // measured from the top: fraction 0.3 keeps 0.3 of the side.
            fraction = 1 - fraction;

            // Only four-corner faces are trimmed; any other shape returns the original list
            // itself, not a copy.
            if (this.PointList3D.Count == 4)
            {
                List<Point3D> pointList3D = new List<Point3D>();

                foreach (var item in this.PointList3D)
                {
                    pointList3D.Add(new Point3D(item.X, item.Y, item.Z));
                }

                double maxHeight = pointList3D.Select(a => a.Z).Max();

                for (int i = 0; i < pointList3D.Count; i++)
                {
                    // Acts on each top corner. Its neighbour that is not also at the top edge is
                    // pulled up along the side edge toward it.
                    if (this.PointList3D[i].Z == maxHeight)
                    {
                        Vector3D line;

                        if (RecursivePointList(pointList3D, i + 1).Z == maxHeight)
                        {
                            line = new Vector3D(pointList3D[i], RecursivePointList(pointList3D, i - 1));
                            RecursivePointList(pointList3D, i - 1).X -= fraction * line.X;
                            RecursivePointList(pointList3D, i - 1).Y -= fraction * line.Y;
                            RecursivePointList(pointList3D, i - 1).Z -= fraction * line.Z;
                        }
                        else
                        {
                            line = new Vector3D(pointList3D[i], RecursivePointList(pointList3D, i + 1));
                            RecursivePointList(pointList3D, i + 1).X -= fraction * line.X;
                            RecursivePointList(pointList3D, i + 1).Y -= fraction * line.Y;
                            RecursivePointList(pointList3D, i + 1).Z -= fraction * line.Z;
                        }
                    }
                }
                foreach (var item in pointList3D)
                {
                    // The whole trimmed set is shifted along the normal by the given
                    // displacement, once, after every top corner has been handled.
                    item.X = item.X + displacement * this.Normal.X;
                    item.Y = item.Y + displacement * this.Normal.Y;
                    item.Z = item.Z + displacement * this.Normal.Z;
                }
                return pointList3D;
            }
            else
            {
                return this.PointList3D;
            }
        }

        /// <summary>
        /// Given two flat, coplanar windows, computes the distance between them, which should be used to compute the exterior display element:
        /// p1a, p2a and p3a correspond to the interior window,
        /// p1b, p2b and p3b correspond to the exterior window.
        /// </summary>
        public static double DistanceBetweenPlanes(Point3D p1a, Point3D p2a, Point3D p3a, Point3D p1b, Point3D p2b, Point3D p3b)
        {
            Vector3D unitaria1 = Vector3D.CreateFromPerpendicularTo3Points(p1a, p2a, p3a);
            if (unitaria1 == null)
            {
                throw new ArgumentException("The tree points in the first plane are in line.");
            }
            unitaria1.Normalize();

            Vector3D unitaria2 = Vector3D.CreateFromPerpendicularTo3Points(p1b, p2b, p3b);
            if (unitaria2 == null)
            {
                throw new ArgumentException("The tree points in the first plane are in line.");
            }
            unitaria2.Normalize();

            const double tolerance = 1e-6;
            // The normals are parallel when the absolute value of their dot product is 1, which
            // allows both facing directions.
            if (Math.Abs(Math.Abs(unitaria1 * unitaria2) - 1) > tolerance)
            {
                throw new InvalidOperationException("Planes are not parallel.");
            }

            Vector3D vectorPlaneA_to_planeB = new Vector3D(p1a, p1b);
            // The distance is the projection onto the unit normal of any vector from plane A to
            // plane B.
            return Math.Abs(unitaria1 * vectorPlaneA_to_planeB);
        }
    }
}
