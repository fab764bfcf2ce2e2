/*
 * Reads an XML file of walls, doors and windows into Line-based objects. The constructor loads the
 * document and routes each child of the root to a reader chosen by element name. Each reader turns
 * a child element's attributes into a dictionary and then into an undirected Line. Walls are
 * sorted by storey into walls and wallsLevel2, and a Rotate element sets zRotate. Later steps work
 * on that state: openings are matched to walls by id, each wall is cut into solid pieces between
 * its openings with MixPoint, and a bounding box is built from wall endpoints.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace scan_match.Data
{
    public class Xml
    {
        public readonly string path;
        /// <summary>
        /// In radians. It stays 0 when there is no Rotate element or that element has no Rx
        /// attribute.
        /// </summary>
        public double zRotate = 0;
        public BoundingBox boundingBox;
        public List<Wall> walls = new List<Wall>();
        public List<Opening> openings = new List<Opening>();
        public List<Window> windows = new List<Window>();
        public List<Door> doors = new List<Door>();

        // 分割后的墙
        public List<Wall> separatedWalls = new List<Wall>();
        // 二层墙
        public List<Wall> wallsLevel2 = new List<Wall>();

        /// <summary>
        /// Multiplier for the ids of split wall pieces. For example, wall 3 becomes 768 when it has
        /// no openings, and 769, 770 and so on for its pieces.
        /// </summary>
        int MainRatio = 256;
        public Xml(string path)
        {
            this.path = path;
            XmlDocument document = new XmlDocument();
            XmlNode root;
            // Any load failure, whether a missing file or malformed XML, is printed and rethrown
            // as XmlException, so callers need to catch only that type.
            try
            {
                document.Load(this.path);
                
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw new XmlException("xml file format is wrong");
            }
            root = document.DocumentElement;
            // Only direct children of the root are dispatched. Other element names are ignored,
            // and repeated sections append to the same lists.
            foreach (XmlNode node in root.ChildNodes)
            {
                switch (node.Name)
                {
                    case "WallInfo":
                        GetWalls(node);
                        break;
                    case "DoorInfo":
                        GetDoors(node);
                        break;
                    case "WinInfo":
                        GetWindows(node);
                        break;
                    case "Rotate":
                        GetZRotate(node);
                        break;
                }
            }

        }

        private void GetWalls(XmlNode wallInfo)
        {
            foreach (XmlNode node in wallInfo.ChildNodes)
            {
                Dictionary<string, string> attrPairs = GetAttrPairs(node);
                // Entries with a grider attribute other than "0" are skipped.
                if (attrPairs.ContainsKey("grider") && attrPairs["grider"] != "0")
                {
                    continue;
                }
                Line line = GetLineByAttrValuePairs(attrPairs);
                // WallId, StartX, StartY, EndX and EndY must be present, or the dictionary lookup
                // throws KeyNotFoundException.
                Wall wall = new Wall(attrPairs["WallId"], line, null);
                wall.GetScanQuality(new double[2] { 0.0, 0.0 });
                // Only storey "1" goes to walls. A missing storey attribute or any other value
                // goes to wallsLevel2.
                if (attrPairs.ContainsKey("storey") && attrPairs["storey"] == "1")
                {
                    walls.Add(wall);
                }
                else
                    wallsLevel2.Add(wall);
            }
        }
        private void GetOpenings(XmlNode openingInfo)
        {
            foreach (XmlNode node in openingInfo.ChildNodes)
            {
                Dictionary<string, string> attrPairs = GetAttrPairs(node);
                Opening opening = new Opening(attrPairs["HoleId"], GetLineByAttrValuePairs(attrPairs), wallId:attrPairs["WallId"] );
                openings.Add(opening);
            }
        }
        private void GetWindows(XmlNode windowInfo)
        {
            foreach (XmlNode node in windowInfo.ChildNodes)
            {
                Dictionary<string, string> attrPairs = GetAttrPairs(node);
                // Child elements with no attributes are skipped. Any other element must carry
                // HoleId, WallId and the four coordinates.
                if (attrPairs.Count == 0)
                    continue;
                Window opening = new Window(attrPairs["HoleId"], GetLineByAttrValuePairs(attrPairs), wallId:attrPairs["WallId"]);
                windows.Add(opening);
            }
        }
        private void GetDoors(XmlNode doorInfo)
        {
            foreach (XmlNode node in doorInfo.ChildNodes)
            {
                Dictionary<string, string> attrPairs = GetAttrPairs(node);
                if (attrPairs.Count == 0)
                    continue;
                Door door = new Door(attrPairs["HoleId"], GetLineByAttrValuePairs(attrPairs), wallId:attrPairs["WallId"]);
                doors.Add(door);
            }
        }
        private void GetZRotate(XmlNode rotateInfo)
        {
            foreach (XmlAttribute attribute in rotateInfo.Attributes)
            {
                if (attribute.Name != "Rx")
                    continue;
                // Rx is given in degrees and converted to radians, so 90 becomes about 1.5708. The
                // invariant culture makes '.' the decimal separator on every locale.
                zRotate = (double.Parse( attribute.Value, CultureInfo.InvariantCulture ) / 180.0) * Math.PI;
                break;
            }
        }

        private Dictionary<string, string> GetAttrPairs(XmlNode infoNode)
        {
            Dictionary<string, string> attrPairs = new Dictionary<string, string>();
            foreach (XmlAttribute attr in infoNode.Attributes)
                attrPairs[attr.Name] = attr.Value;
            return attrPairs;
        }
        private Line GetLineByAttrValuePairs(Dictionary<string, string> attrPairs)
        {
            double[] wallStart = new double[] { double.Parse(attrPairs["StartX"], CultureInfo.InvariantCulture), double.Parse(attrPairs["StartY"], CultureInfo.InvariantCulture) };
            double[] end = new double[] { double.Parse(attrPairs["EndX"], CultureInfo.InvariantCulture), double.Parse(attrPairs["EndY"], CultureInfo.InvariantCulture) };
            // The line is undirected, so its start and end may be swapped relative to the file's
            // Start and End attributes.
            Line line = new Line(wallStart, end);
            return line;
        }
        
        /// <summary>
        /// Each opening goes to the first wall in walls whose id equals its wallId. Only
        /// first-storey walls are searched, and an opening with no match ends the loop with an
        /// XmlException.
        /// </summary>
        private void AddOpening2Wall()
        {
            foreach (var opening in openings)
            {
                var result = walls.Where(w => opening.wallId == w.id);
                try
                {
                    var wall = result.ToList()[0];
                wall.openings.Add(opening);
                }
                catch(Exception e)
                {
                    Console.WriteLine(e.Message);
                    throw new XmlException("opening's wall is not exits");
                }
            }
        }
        /// <summary>
        /// Replaces separatedWalls with the solid pieces of every first-storey wall. Wall ids must
        /// parse as int.
        /// </summary>
        private void SeparateWallByOpening()
        {

            List<Wall> wallsSeparated = new List<Wall>();
            foreach (Wall wall in walls)
            {
                if (wall.openings.Count == 0)
                {
                    Wall _wall = new Wall((int.Parse(wall.id) * this.MainRatio).ToString(), wall.start, wall.end, wall.type);
                    wallsSeparated.Add(_wall);
                    continue;
                }
                // The points are sorted by x+y, the same key Line uses to order its endpoints, so
                // they run from the wall's start toward its end unless x+y is constant along the
                // wall.
                List<MixPoint> pointsSorted = MixPoint.GetSortedMixPointsByWall(wall);
                int i = 1;
                foreach (MixPoint mixpoint in pointsSorted)
                {
                    if (mixpoint.next == null)
                        break;
                    // Only spans from the wall start or an opening end to an opening start or the
                    // wall end are solid wall. For example, a wall from (0,0) to (1000,0) with an
                    // opening from (300,0) to (400,0) gives sums 0, 300, 400 and 1000, and the
                    // pieces (0,0)-(300,0) and (400,0)-(1000,0).
                    if (
                            (mixpoint.pointType == "WallStart" && mixpoint.next.pointType == "OpeningStart")
                            ||
                            (mixpoint.pointType == "OpeningEnd" && mixpoint.next.pointType == "OpeningStart")
                            ||
                            (mixpoint.pointType == "OpeningEnd" && mixpoint.next.pointType == "WallEnd")
                     
                        )
                    {
                        Wall _wall = new Wall((int.Parse(wall.id) * this.MainRatio + i).ToString(), mixpoint.coordinate, mixpoint.next.coordinate, wall.type);
                        // Pieces shorter than 100 units are dropped without advancing i, so the
                        // kept pieces get consecutive suffixes.
                        if (_wall.length < 100)
                            continue;
                        wallsSeparated.Add(_wall);
                        i += 1;
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            this.separatedWalls = wallsSeparated;
        }
        /// <summary>
        /// Only first-storey wall endpoints are collected, and doors, windows and wallsLevel2 are
        /// not included.
        /// </summary>
        private void GetBoundingBox()
        {
            List<double[]> points = new List<double[]>();
            foreach (var wall in walls)
            {
                points.Add(wall.start);
                points.Add(wall.end);
            }
            this.boundingBox = new BoundingBox(points);
        }

    }

    /// <summary>
    /// One endpoint of a wall or opening. sum is its x+y sort key, and next links to the following
    /// point in sorted order.
    /// </summary>
    class MixPoint
    {
        public string pointType;
        public double[] coordinate;
        public MixPoint next;
        public double sum;
        public MixPoint(string pointType,
                        double[] coordinate,
                        MixPoint next,
                        double sum)
        {
            this.coordinate = coordinate;
            this.pointType = pointType;
            this.next = next;
            this.sum = sum;
        }
        public static List<MixPoint> GetSortedMixPointsByWall(Wall wall)
        {
            List<MixPoint> pointsSorted = new List<MixPoint>();
            pointsSorted.Add(new MixPoint("WallStart", wall.start, null, wall.start[0] + wall.start[1]));
            pointsSorted.Add(new MixPoint("WallEnd", wall.end, null, wall.end[0] + wall.end[1]));
            foreach (Opening opening in wall.openings)
            {
                pointsSorted.Add(new MixPoint("OpeningStart", opening.start, null, opening.start[0] + opening.start[1]));
                pointsSorted.Add(new MixPoint("OpeningEnd", opening.end, null, opening.end[0] + opening.end[1]));
            }
            // List.Sort is not stable, so points with equal x+y can come out in either order.
            pointsSorted.Sort((x, y) => x.sum.CompareTo(y.sum));
            // Each point links to its successor. The last one keeps next as null, which ends the
            // walk in SeparateWallByOpening.
            for (int i = 0; i < pointsSorted.Count; i++)
            {
                if (i != pointsSorted.Count - 1)
                    pointsSorted[i].next = pointsSorted[i + 1];
            }
            return pointsSorted;
        }
    }
    
}
