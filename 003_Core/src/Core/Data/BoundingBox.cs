/*
 * Computes an axis-aligned 2D rectangle from a list of points, where each point is an array read
 * only at index 0 (x) and index 1 (y). The constructor fills the scalar bounds first and then
 * packs them into the min, max and size arrays. Merge builds the union of two boxes by passing two
 * corner points back through the same constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace scan_match.Data
{
    public class BoundingBox
    {
        public double minX;
        public double minY;
        public double maxX;
        public double maxY;
        public double[] min;
        public double[] max;
        public double[] size;
        /// <summary>
        /// An empty list makes the LINQ Max call throw InvalidOperationException. A single point
        /// gives a size of {0, 0}.
        /// </summary>
        public BoundingBox(List<double[]> points)
        {
            var pointXs = points.Select(p => p[0]);
            var pointYs = points.Select(p => p[1]);
            maxX = pointXs.Max();
            minX = pointXs.Min();
            maxY = pointYs.Max();
            minY = pointYs.Min();
            min = new double[] { minX, minY };
            max = new double[] { maxX, maxY };
            size = new double[] { maxX - minX, maxY - minY };
        }

        public static BoundingBox Merge(BoundingBox b1, BoundingBox b2)
        {
            // Example: b1 spanning x 0..2 and b2 spanning x 1..5 give corners at x 0 and x 5, so
            // the merged box spans x 0..5.
            var pt1 = new double[] { Math.Min(b1.minX, b2.minX), Math.Min(b1.minY, b2.minY) };
            var pt2 = new double[] { Math.Max(b1.maxX, b2.maxX), Math.Max(b1.maxY, b2.maxY) };
            return new BoundingBox(new List<double[]> { pt1, pt2 });
        }
    }
}
