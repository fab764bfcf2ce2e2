/*
 * Line stores a 2D segment as two-element coordinate arrays. Unless it is built as directed, it
 * orders its endpoints so the one with the smaller x+y comes first, which makes the same segment
 * come out the same whichever order its ends were given. Opening, Window and Door add their own id
 * and the id of their host wall. Wall adds an id, a type, a scan-quality value and a list of
 * openings.
 */
using System;
using System.Collections.Generic;

namespace scan_match.Data
{
    public class Line
    {
        /// <summary>
        /// Coordinate arrays are kept by reference, not copied, so later changes to the caller's
        /// array move this line too.
        /// </summary>
        public double[] start;
        public double[] end;
        /// <summary>
        /// Length and center are computed once in the constructor and do not follow later changes
        /// to start or end.
        /// </summary>
        public double length;
        public double[] center;
        /// <summary>
        /// Index 0 is read as x and index 1 as y, so both arrays need at least two elements.
        /// </summary>
        public Line(double[] start, double[] end, bool isDirected = false)
        {
            if (isDirected)
            {
                this.start = start;
                this.end = end;
            }
            else
            {
                // Start becomes the endpoint with the smaller x+y, with ties broken by the smaller
                // x. For example, (5,0) and (1,3) have sums 5 and 4, so (1,3) becomes start.
                this.start = start[0] + start[1] < end[0] + end[1] || start[0] + start[1] == end[0] + end[1] && start[0] < end[0] ? start : end;
                // Reference comparison picks whichever array was not chosen as start, even when
                // both hold equal values.
                this.end = this.start == start ? end : start;
            }
            // The midpoint does not depend on which endpoint became start, so the raw parameters
            // are used.
            center = new double[] { (start[0] + end[0]) / 2.0, (start[1] + end[1]) / 2.0 };
            length = GetLength(this.start, this.end);
        }
        private static double GetLength(double[] start, double[] end)
        {
            return Math.Sqrt(Math.Pow(start[0] - end[0], 2) + Math.Pow(start[1] - end[1], 2));
        }
        public override string ToString()
        {
            // Casting to int truncates toward zero, and Math.Round rounds halves to even by
            // default, so a length of 2.5 prints as 2.
            return $"start:[{(int)start[0]}, {(int)start[1]}]  end:[{(int)end[0]}, {(int)end[1]}] length:{Math.Round(length)}";
        }
    }

    public class Opening : Line
    {
        public string wallId;
        public string id;
        public Opening(string id, double[] start, double[] end, string wallId) : base(start, end, false)
        {
            this.wallId = wallId;
            this.id = id;
        }
        public Opening(string id, Line line, string wallId) : base(line.start, line.end, false)
        {
            this.id = id;
            this.wallId = wallId;
        }
        public override string ToString()
        {
            // The label is the first five characters of wallId when wallId is longer than five.
            // Otherwise, including when wallId is null, it falls back to the opening's own id.
            var id = this.wallId?.Length > 5 ?
                this.wallId?.Substring(0, 5)
                : this.id;
            return $"start:[{(int)start[0]}, {(int)start[1]}]  end:[{(int)end[0]}, {(int)end[1]}]  id:{id},  length:{Math.Round(length)}";
        }
    }

    public class Window : Line
    {
        public string wallId;
        public string id;
        public Window(string id, double[] start, double[] end, string wallId) : base(start, end, false)
        {
            this.wallId = wallId;
            this.id = id;
        }
        public Window(string id, Line line, string wallId) : base(line.start, line.end, false)
        {
            this.id = id;
            this.wallId = wallId;
        }
        public override string ToString()
        {
            var id = this.wallId?.Length > 5 ?
                this.wallId?.Substring(0, 5)
                : this.id;
            return $"start:[{(int)start[0]}, {(int)start[1]}]  end:[{(int)end[0]}, {(int)end[1]}]  id:{id},  length:{Math.Round(length)}";
        }
    }

    public class Door : Line
    {
        public string wallId;
        public string id;
        public Door(string id, double[] start, double[] end, string wallId) : base(start, end, false)
        {
            this.wallId = wallId;
            this.id = id;
        }
        public Door(string id, Line line, string wallId) : base(line.start, line.end, false)
        {
            this.id = id;
            this.wallId = wallId;
        }
        public override string ToString()
        {
            var id = this.wallId?.Length > 5 ?
                this.wallId?.Substring(0, 5)
                : this.id;
            return $"start:[{(int)start[0]}, {(int)start[1]}]  end:[{(int)end[0]}, {(int)end[1]}]  id:{id},  length:{Math.Round(length)}";
        }
    }

    public class Wall : Line
    {
        public string type;
        public double scanQuality;
        public string id;
        public List<Opening> openings;
        public Wall(string id, double[] start, double[] end, string type) : base(start, end, false)
        {
            this.id = id;
            this.type = type;
            this.openings = new List<Opening>();
            // Only this constructor sets scanQuality. The Line-based one leaves it at 0 until
            // GetScanQuality is called.
            GetScanQuality(new double[2]);
        }
        public Wall(string id, Line line, string type) : base(line.start, line.end, false)
        {
            this.id = id;
            this.type = type;
            this.openings = new List<Opening>();
        }
        /// <summary>
        /// The scan point is not read, and the quality is set to 1.0.
        /// </summary>
        internal void GetScanQuality(double[] scanPoint)
        {
            scanQuality = 1.0;
        }
        public override string ToString()
        {
            // This reads id directly, so id must be non-null here.
            var id = this.id.Length > 5 ?
                this.id.Substring(0, 5)
                : this.id;
            return $"start:[{(int)start[0]}, {(int)start[1]}]  end:[{(int)end[0]}, {(int)end[1]}]  id:{id},  length:{Math.Round(length)}";
        }
    }
}
