/*
 * Binary searches a list of points sorted by ascending X for the pair of neighbouring points that
 * brackets a given x. FindIntervalIndex returns the indices and clamps to the end interval when x
 * lies outside the range. FindInterval returns the points themselves, and returns (null, null)
 * when x is outside the range.
 */
using Informes.Modelo;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Informes.Modelo
{
    internal static class PointFunctions
    {
        /// <summary>
        /// Busca el intervalo que contiene a x en una lista de puntos.
        /// </summary>
        public static Tuple<int, int> FindIntervalIndex(double x, List<Cartesian2D> points)
        {
            int left = 0;
            int right = points.Count - 1;
            // The loop stops when the indices are adjacent, and an exact match moves left. For X =
            // [0, 10, 20, 30], x = 15 gives (1, 2) and x = 20 gives (2, 3). A single point gives
            // (0, 0).
            while (right - left > 1)
            {
                int m = (left + right) / 2;
                if (points[m].X > x)
                { right = m; }
                else
                {
                    left = m;
                }
            }
            return new Tuple<int, int>(left, right);
        }
        public static (Cartesian2D?, Cartesian2D?) FindInterval(double x, List<Cartesian2D> points)
        {
            // An empty list throws here because points[-1] is out of range.
            if (x > points[points.Count - 1].X || x < points[0].X)
            {
                return (null, null);
            }
            int left = 0;
            int right = points.Count - 1;
            while (right - left > 1)
            {
                int m = (left + right) / 2;
                if (points[m].X > x)
                { right = m; }
                else
                {
                    left = m;
                }
            }
            return (points[left], points[right]);
        }
    }
}
