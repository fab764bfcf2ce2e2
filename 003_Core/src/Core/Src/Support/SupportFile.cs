/*
 * Static helpers that move data between files and AutoCAD geometry types, plus a few process and
 * lookup utilities. The deviation readers turn JSON or JSON Lines files into lists of
 * Point3dCollection, where each collection is an ordered pair of points drawn as one deviation.
 * The floor-plan reader turns four arrays into point lists and packs them into a Bims. The writers
 * emit point clouds, matrices and verification info as text. The search methods return the index
 * of the first matching Group, or the failure code from GlobalFixedConfig. No state is shared, and
 * none of the methods needs to be called in any set order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using System.Windows.Forms;
using Core.Src.Ota;
using Core.Src.Comm;
using Core.Src.Input;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Core.Src.Support
{
    public class SupportFile
    {

        /// <summary>
        /// Serializes the whole object as one JSON document; the false flag makes the writer
        /// replace any earlier file content instead of appending.
        /// </summary>
        public static void Write2Txt_Verification(VerificationInfo verifInfo, string verificationTxt_FilePath)
        {
            using (StreamWriter writer = new StreamWriter(verificationTxt_FilePath, false))
            {
                writer.Write(JsonConvert.SerializeObject(verifInfo));
            }
        }

        /// <summary>
        /// Reads one JSON object per line, each with a start/end segment, a direction word and a
        /// length, and turns each into a two-point deviation anchored at the segment midpoint.
        /// Returns null when the file is missing or no line reaches the list-creation step, so
        /// callers must check for null.
        /// </summary>
        public static List<Point3dCollection> ReadFromJsonl_DeviationsV1(string deviationsJsonl_FilePath)
        {
            // Created lazily at the first fully parsed record, which is why null rather than an
            // empty list stands for "nothing read".
            List<Point3dCollection> deviations_List = null;
            if (File.Exists(deviationsJsonl_FilePath))
            {
                using (FileStream file = new FileStream(deviationsJsonl_FilePath, FileMode.Open))
                {
                    using (StreamReader reader = new StreamReader(file))
                    {
                        while (!reader.EndOfStream)
                        {
                            string oneLine = reader.ReadLine();
                            // Each line must be a complete JSON object; a blank or malformed line
                            // makes JObject.Parse throw, and the exception ends the whole read.
                            JObject oneData = JObject.Parse(oneLine);
                            if (oneData != null && oneData.ContainsKey("line") && oneData.ContainsKey("direction") && oneData.ContainsKey("value"))
                            {
                                JObject line_JObj = oneData["line"] as JObject;
                                JValue direction_JVal = oneData["direction"] as JValue;
                                JValue value_JVal = oneData["value"] as JValue;
                                if (line_JObj != null && direction_JVal != null && value_JVal != null && line_JObj.ContainsKey("start") && line_JObj.ContainsKey("end"))
                                {
                                    JArray start_JArr = line_JObj["start"] as JArray;
                                    JArray end_JArr = line_JObj["end"] as JArray;
                                    string direction = direction_JVal.ToString();
                                    double value = double.Parse(value_JVal.ToString());
                                    Vector3d dimDirection = new Vector3d(0, 0, 0);
                                    // Only these four words map to a unit axis; any other word
                                    // leaves the zero vector, so the second point would equal the
                                    // first.
                                    if (direction == "left") { dimDirection = -Vector3d.XAxis; } else if (direction == "right") { dimDirection = Vector3d.XAxis; } else if (direction == "up") { dimDirection = Vector3d.YAxis; } else if (direction == "down") { dimDirection = -Vector3d.YAxis; }
                                    // Points are 2D here: arrays of any length other than two are
                                    // skipped silently.
                                    if (start_JArr != null && end_JArr != null && start_JArr.Count == 2 && end_JArr.Count == 2)
                                    {
                                        JValue start_X_JVal = start_JArr[0] as JValue;
                                        JValue start_Y_JVal = start_JArr[1] as JValue;
                                        JValue end_X_JVal = end_JArr[0] as JValue;
                                        JValue end_Y_JVal = end_JArr[1] as JValue;
                                        if (start_X_JVal != null && start_Y_JVal != null && end_X_JVal != null && end_Y_JVal != null)
                                        {
                                            double start_X = double.Parse(start_X_JVal.ToString());
                                            double start_Y = double.Parse(start_Y_JVal.ToString());
                                            double end_X = double.Parse(end_X_JVal.ToString());
                                            double end_Y = double.Parse(end_Y_JVal.ToString());
                                            // The anchor is the segment midpoint, with z forced to
                                            // 0, e.g. start (0,0) and end (4,2) give (2,1,0).
                                            Point3d quality_P1 = new Point3d((start_X + end_X) / 2, (start_Y + end_Y) / 2, 0.0);
                                            // Offsets the midpoint along the direction by the
                                            // value, e.g. (2,1,0) with "left" and 3 gives
                                            // (-1,1,0).
                                            Point3d quality_P2 = quality_P1 + dimDirection * value;
                                            // The list is created before the direction check
                                            // below, so a file whose records all have unknown
                                            // directions returns an empty list, not null.
                                            if (deviations_List == null) deviations_List = new List<Point3dCollection>();
                                            // Point order depends on the direction: "left" and
                                            // "down" keep midpoint-first, while "right" and "up"
                                            // put the offset point first, e.g. "right" with 3 from
                                            // (2,1) stores [(5,1),(2,1)]. An unknown direction
                                            // adds nothing.
                                            if (direction == "left" || direction == "down") { deviations_List.Add(new Point3dCollection { quality_P1, quality_P2 }); } else if (direction == "right" || direction == "up") { deviations_List.Add(new Point3dCollection { quality_P2, quality_P1 }); }
                                        }
                                    }
                                }
                            }
                        }
                        reader.Close();
                        reader.Dispose();
                    }
                    file.Close();
                    file.Dispose();
                }
            }
            return deviations_List;
        }

        /// <summary>
        /// Reads JSON Lines records that each carry two independent deviations, each given by a
        /// direction word, a length and its own 2D anchor point. Unlike V1, it always returns a
        /// list, which is empty if the file is missing.
        /// </summary>
        public static List<Point3dCollection> ReadFromJsonl_DeviationsV2(string deviationsJsonl_FilePath)
        {
            List<Point3dCollection> deviations_List = new List<Point3dCollection>();
            if (File.Exists(deviationsJsonl_FilePath))
            {
                using (FileStream file = new FileStream(deviationsJsonl_FilePath, FileMode.Open))
                {
                    using (StreamReader reader = new StreamReader(file))
                    {
                        while (!reader.EndOfStream)
                        {
                            string oneLine = reader.ReadLine();
                            JObject oneData = JObject.Parse(oneLine);
                            // All seven keys must be present or the line is skipped whole; a line
                            // with only one complete deviation contributes nothing.
                            if (oneData != null && oneData.ContainsKey("line") && oneData.ContainsKey("direction1") && oneData.ContainsKey("value1") && oneData.ContainsKey("point1") && oneData.ContainsKey("direction2") && oneData.ContainsKey("value2") && oneData.ContainsKey("point2"))
                            {
                                JObject line_JObj = oneData["line"] as JObject;
                                JValue direction1_JVal = oneData["direction1"] as JValue;
                                JValue value1_JVal = oneData["value1"] as JValue;
                                JArray point1_JArr = oneData["point1"] as JArray;
                                JValue direction2_JVal = oneData["direction2"] as JValue;
                                JValue value2_JVal = oneData["value2"] as JValue;
                                JArray point2_JArr = oneData["point2"] as JArray;
                                // The "start" and "end" keys of the line object are required for
                                // the record to be accepted, although the anchors come from point1
                                // and point2.
                                if (line_JObj != null && direction1_JVal != null && value1_JVal != null && point1_JArr != null && direction2_JVal != null && value2_JVal != null && point2_JArr != null && line_JObj.ContainsKey("start") && line_JObj.ContainsKey("end"))
                                {
                                    Vector3d dimDirection1 = GetDir(direction1_JVal);
                                    Vector3d dimDirection2 = GetDir(direction2_JVal);
                                    double value1 = double.Parse(value1_JVal.ToString());
                                    double value2 = double.Parse(value2_JVal.ToString());
                                    // A malformed point array yields the origin rather than
                                    // skipping the record, so a bad anchor silently places the
                                    // deviation at (0,0,0).
                                    Point3d quality_P1 = GetPoint(point1_JArr);
                                    Point3d quality_P2 = GetPoint(point2_JArr);
                                    // Each deviation runs from its anchor to the anchor plus
                                    // direction times value, always anchor-first, unlike V1's
                                    // direction-dependent order.
                                    Point3dCollection deviation1 = GetDim(dimDirection1, value1, quality_P1);
                                    Point3dCollection deviation2 = GetDim(dimDirection2, value2, quality_P2);
                                    if (deviation1 != null) { deviations_List.Add(deviation1); }
                                    if (deviation2 != null) { deviations_List.Add(deviation2); }
                                }
                            }
                        }
                        reader.Close();
                        reader.Dispose();
                    }
                    file.Close();
                    file.Dispose();
                }
            }
            return deviations_List;
        }

        /// <summary>
        /// Reads a single JSON document with "left" and "right" arrays of original/projection point
        /// pairs, already in 3D. All left pairs come before all right pairs in the result. A
        /// missing file gives an empty list.
        /// </summary>
        public static List<Point3dCollection> ReadFromJson_DeviationsV3(string projectionsJson_FilePath)
        {
            List<Point3dCollection> deviations_List = new List<Point3dCollection>();
            if (File.Exists(projectionsJson_FilePath))
            {
                string json = File.ReadAllText(projectionsJson_FilePath);
                // The whole file must be one JSON object; a missing "left" or "right" key yields
                // null for that array, which the helper treats as empty.
                JObject oneData = JObject.Parse(json);
                JArray left_JArr = oneData["left"] as JArray;
                JArray right_JArr = oneData["right"] as JArray;
                List<Point3dCollection> left_List = ReadFromArr_DeviationsV3(left_JArr);
                List<Point3dCollection> right_List = ReadFromArr_DeviationsV3(right_JArr);
                deviations_List.AddRange(left_List);
                deviations_List.AddRange(right_List);
            }
            return deviations_List;
        }

        /// <summary>
        /// Converts one array of objects into original-to-projection pairs; entries without both
        /// keys or without exactly three coordinates each are skipped.
        /// </summary>
        static List<Point3dCollection> ReadFromArr_DeviationsV3(JArray leftRight_JArr)
        {
            List<Point3dCollection> leftRight_List = new List<Point3dCollection>();
            if (leftRight_JArr != null)
            {
                for (int i = 0; i < leftRight_JArr.Count; i++)
                {
                    JObject oneData = leftRight_JArr[i] as JObject;
                    if (oneData != null && oneData.ContainsKey("original_point") && oneData.ContainsKey("projection_point"))
                    {
                        JArray original_JArr = oneData["original_point"] as JArray;
                        JArray projection_JArr = oneData["projection_point"] as JArray;
                        if (original_JArr != null && projection_JArr != null && original_JArr.Count == 3 && projection_JArr.Count == 3)
                        {
                            // Only the array lengths are checked; a coordinate that is not a plain
                            // value or not a number string throws here and aborts the whole read.
                            double ori_X = double.Parse((original_JArr[0] as JValue).ToString());
                            double ori_Y = double.Parse((original_JArr[1] as JValue).ToString());
                            double ori_Z = double.Parse((original_JArr[2] as JValue).ToString());
                            double proj_X = double.Parse((projection_JArr[0] as JValue).ToString());
                            double proj_Y = double.Parse((projection_JArr[1] as JValue).ToString());
                            double proj_Z = double.Parse((projection_JArr[2] as JValue).ToString());
                            Point3dCollection deviation = new Point3dCollection();
                            deviation.Add(new Point3d(ori_X, ori_Y, ori_Z));
                            // The original point is added first, so each pair runs from measured
                            // point to its projection.
                            deviation.Add(new Point3d(proj_X, proj_Y, proj_Z));
                            leftRight_List.Add(deviation);
                        }
                    }
                }
            }
            return leftRight_List;
        }

        /// <summary>
        /// Maps "left", "right", "up" and "down" to the negative X, positive X, positive Y and
        /// negative Y unit vectors. Null or any other text gives the zero vector, so a length
        /// applied to it has no effect.
        /// </summary>
        public static Vector3d GetDir(JValue direction_JVal)
        {
            Vector3d direction = new Vector3d(0, 0, 0);
            if (direction_JVal != null)
            {
                string directionStr = direction_JVal.ToString();
                if (directionStr == "left") { direction = -Vector3d.XAxis; } else if (directionStr == "right") { direction = Vector3d.XAxis; } else if (directionStr == "up") { direction = Vector3d.YAxis; } else if (directionStr == "down") { direction = -Vector3d.YAxis; }
            }
            return direction;
        }

        /// <summary>
        /// Parses a two-element [x, y] array into a point at z = 0; a null array, any other length
        /// or non-value elements fall back to the origin instead of failing.
        /// </summary>
        public static Point3d GetPoint(JArray point_JArr)
        {
            Point3d point = Point3d.Origin;
            if (point_JArr != null && point_JArr.Count == 2)
            {
                JValue x_JVal = point_JArr[0] as JValue;
                JValue y_JVal = point_JArr[1] as JValue;
                if (x_JVal != null && y_JVal != null)
                {
                    double x = double.Parse(x_JVal.ToString());
                    double y = double.Parse(y_JVal.ToString());
                    point = new Point3d(x, y, 0);
                }
            }
            return point;
        }

        /// <summary>
        /// Builds a two-point collection from p to p + dir × value, e.g. p (1,1,0), dir +Y and
        /// value 2 give [(1,1,0),(1,3,0)]. A negative value reverses the offset, and a zero vector
        /// gives two equal points.
        /// </summary>
        public static Point3dCollection GetDim(Vector3d dir_Vec, double value, Point3d p)
        {
            Point3dCollection dim = new Point3dCollection();
            dim.Add(p);
            dim.Add(p + dir_Vec * value);
            return dim;
        }

        /// <summary>
        /// Returns null only when the file does not exist; otherwise each of the four categories
        /// becomes a list, empty when its key is absent or not an array.
        /// </summary>
        public static Bims ReadFromJson_FloorPlan(string floorPlanJson_FilePath)
        {
            if (File.Exists(floorPlanJson_FilePath))
            {
                string json = File.ReadAllText(floorPlanJson_FilePath);
                // Parse errors on a malformed file propagate to the caller; they are not turned
                // into a null result.
                JObject oneData = JObject.Parse(json);
                JArray wall_JArr = oneData["walls"] as JArray;
                JArray door_JArr = oneData["doors"] as JArray;
                JArray window_JArr = oneData["windows"] as JArray;
                JArray polygon_JArr = oneData["polygons"] as JArray;
                List<Point3dCollection> wall_List = ReadFromArr_Bim(wall_JArr);
                List<Point3dCollection> door_List = ReadFromArr_Bim(door_JArr);
                List<Point3dCollection> window_List = ReadFromArr_Bim(window_JArr);
                List<Point3dCollection> polygon_List = ReadFromArr_Bim(polygon_JArr);
                // The four lists go in the order the Bims constructor expects: walls, doors,
                // windows, polygons.
                return new Bims(wall_List, door_List, window_List, polygon_List);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Each array entry is one element given as a list of [x, y] points; each is turned into
        /// one collection in input order at z = 0.
        /// </summary>
        static List<Point3dCollection> ReadFromArr_Bim(JArray bim_JArr)
        {
            List<Point3dCollection> bim_List = new List<Point3dCollection>();
            if (bim_JArr != null)
            {
                for (int i = 0; i < bim_JArr.Count; i++)
                {
                    // Entries that are not arrays are dropped without leaving a gap, so list
                    // indices may not match the JSON indices.
                    JArray pts_JArr = bim_JArr[i] as JArray;
                    if (pts_JArr != null)
                    {
                        Point3dCollection obj = new Point3dCollection();
                        for (int j = 0; j < pts_JArr.Count; j++)
                        {
                            JArray pt0_JArr = pts_JArr[j] as JArray;
                            // Points with other than two coordinates are skipped, but the element
                            // is still kept.
                            if (pt0_JArr != null && pt0_JArr.Count == 2)
                            {
                                double x = double.Parse((pt0_JArr[0] as JValue).ToString());
                                double y = double.Parse((pt0_JArr[1] as JValue).ToString());
                                obj.Add(new Point3d(x, y, 0));
                            }
                        }
                        // Added even when no point survived, so an element can appear as an empty
                        // collection.
                        bim_List.Add(obj);
                    }
                }
            }
            return bim_List;
        }

        /// <summary>
        /// Names the file with the configured prefix plus the local time to a ten-thousandth of a
        /// second, in the form yyyyMMdd-HHmmss-ffff. Calls within the same tick get the same name.
        /// </summary>
        public static string Get_DisplayDwg_FilePath(string folderPath)
        {
            string shortFileName = string.Format("{0}_{1}.dwg", GlobalConfig.mDisplayDwg_FileNamePrefix, DateTime.Now.ToString("yyyyMMdd-HHmmss-ffff"));
            string destFilePath = Path.Combine(folderPath, shortFileName);
            return destFilePath;
        }

        /// <summary>
        /// Writes a point file whose first line is the point count and whose following lines are "x
        /// y z intensity", one per point. The four lists are read in step by index, so ys, zs and
        /// _is must be at least as long as xs.
        /// </summary>
        public static void Write2Pts_XYZs(List<double> xs, List<double> ys, List<double> zs, List<int> _is, string pts_FilePath)
        {
            // Does nothing for an empty cloud or when the target file already exists, so an
            // existing file is never overwritten.
            if (xs.Count > 0 && !File.Exists(pts_FilePath))
            {
                using (FileStream file = new FileStream(pts_FilePath, FileMode.Create))
                {
                    using (StreamWriter sw = new StreamWriter(file))
                    {
                        // The count uses xs alone and ends with "\n", not the platform newline.
                        string str = string.Format("{0}\n", xs.Count);
                        for (int i = 0; i < xs.Count; i++)
                        {
                            // Values are formatted with the current culture, so a locale that uses
                            // a decimal comma writes commas into the coordinates.
                            str += string.Format("{0} {1} {2} {3}\n", xs[i], ys[i], zs[i], _is[i]);
                            if (i % 1000 == 0)
                            {
                                sw.Write(str);
                                str = "";
                            }
                        }
                        sw.Write(str);
                        sw.Close();
                        sw.Dispose();
                    }
                    file.Close();
                    file.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads a transform matrix from a text file with one row per line. It returns true and
        /// sets mat only when exactly 12 or 16 numbers were collected; in every other case mat
        /// becomes the identity and the result is false.
        /// </summary>
        public static bool ReadFromTxt_Mat(string matTxt_FilePath, ref Matrix3d mat)
        {
            if (File.Exists(matTxt_FilePath))
            {
                List<double> eles = new List<double>();
                using (FileStream file = new FileStream(matTxt_FilePath, FileMode.Open))
                {
                    using (StreamReader reader = new StreamReader(file))
                    {
                        while (!reader.EndOfStream)
                        {
                            string oneLine = reader.ReadLine();
                            if (oneLine != null)
                            {
                                // Tab is tried first; when it yields fewer than three fields, the
                                // line is split on single spaces instead. Repeated spaces
                                // therefore create empty fields, and the line is then skipped
                                // because its field count is no longer 3 or 4.
                                string[] eleStrs = oneLine.Split('\t');
                                if (eleStrs.Length < 3)
                                {
                                    eleStrs = oneLine.Split(' ');
                                }
                                // Rows of three numbers get a zero fourth column, and rows of four
                                // are kept as given; lines with any other field count, such as
                                // blank lines, are ignored.
                                if (eleStrs.Length == 3)
                                {
                                    // double.Parse uses the current culture and throws on a
                                    // non-numeric field, which aborts the read rather than
                                    // returning false.
                                    eles.Add(double.Parse(eleStrs[0]));
                                    eles.Add(double.Parse(eleStrs[1]));
                                    eles.Add(double.Parse(eleStrs[2]));
                                    eles.Add(0.0);
                                }
                                else if (eleStrs.Length == 4)
                                {
                                    eles.Add(double.Parse(eleStrs[0]));
                                    eles.Add(double.Parse(eleStrs[1]));
                                    eles.Add(double.Parse(eleStrs[2]));
                                    eles.Add(double.Parse(eleStrs[3]));
                                }
                            }
                        }
                        reader.Close();
                        reader.Dispose();
                    }
                    file.Close();
                    file.Dispose();
                }

                // Twelve values mean three rows were read, so the affine bottom row 0 0 0 1 is
                // appended, e.g. three rows "1 0 0 5", "0 1 0 6", "0 0 1 7" give a pure
                // translation by (5,6,7).
                if (eles.Count == 12)
                {
                    eles.Add(0);
                    eles.Add(0);
                    eles.Add(0);
                    eles.Add(1);
                    // The values fill the matrix in the order they were read, row by row.
                    mat = new Matrix3d(eles.ToArray());
                    return true;
                }
                else if (eles.Count == 16)
                {
                    mat = new Matrix3d(eles.ToArray());
                    return true;
                }
            }
            // Reached for a missing file and for any count other than 12 or 16.
            mat = Matrix3d.Identity;
            return false;
        }

        /// <summary>
        /// Writes the top-left size × size block of the matrix, with values separated by single
        /// spaces and rows ended by "\n". Size 3 drops the translation column and bottom row, and
        /// size 4 writes the full matrix that ReadFromTxt_Mat can read back.
        /// </summary>
        public static void Write2Txt_Mat(Matrix3d mat, int size, string matTxt_FilePath)
        {
            string str = "";
            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    // Values are appended with the default culture-sensitive number formatting.
                    str += mat[i, j];
                    if (j != size - 1)
                    {
                        str += " ";
                    }
                }
                str += "\n";
            }
            // Replaces any existing file.
            File.WriteAllText(matTxt_FilePath, str);
        }

        /// <summary>
        /// Shows a modal single-file open dialog and returns the chosen path, or an empty string if
        /// the user cancels or closes it.
        /// </summary>
        public static string SelectFile2Open(string init_FolderPath, string title, string filter)
        {
            string filePath = "";
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = false;
            dialog.InitialDirectory = init_FolderPath;
            dialog.Title = title;
            dialog.Filter = filter;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                filePath = dialog.FileName;
            }
            return filePath;
        }

        /// <summary>
        /// Returns the free bytes on the first drive whose root name, such as "C:\", begins the
        /// upper-cased path, e.g. "c:\data" matches "C:\". It returns 0 when no drive matches, so 0
        /// can mean either a full drive or an unmatched path.
        /// </summary>
        public static long GetFreeSpace_ByPath(string path)
        {
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo d in drives)
            {
                if (path.ToUpper().StartsWith(d.Name))
                {
                    return d.TotalFreeSpace;
                }
            }
            return 0;
        }

        /// <summary>
        /// Checks whether the current Windows identity is in the built-in Administrators role;
        /// under UAC, an unelevated admin process reports false.
        /// </summary>
        public static bool IsRunningAsAdministrator()
        {
            using (var id = WindowsIdentity.GetCurrent())
            {
                var principal = new WindowsPrincipal(id);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Starts a fresh copy of the current executable through the shell with the "runas" verb,
        /// which asks Windows for elevation, then ends this process.
        /// </summary>
        public static void RestartAsAdministrator()
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = Process.GetCurrentProcess().MainModule.FileName,
                UseShellExecute = true,
                Verb = "runas"
            };

            try
            {
                Process.Start(startInfo);
                // Exit is reached only if Process.Start did not throw, so the current instance
                // keeps running when elevation fails or is declined.
                Environment.Exit(0);
            }
            catch
            {
                // Any failure to start is caught and reported only on the console; the method then
                // returns normally.
                Console.WriteLine("无法提升到管理员权限，请手动以管理员身份运行！");
            }
        }

        /// <summary>
        /// Forcibly ends every process with the given name, which is taken without the ".exe"
        /// extension. An exception from Kill on one process stops the loop, leaving the rest
        /// running.
        /// </summary>
        public static void KillProcess_ByName(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            if (processes.Length > 0)
            {
                foreach (Process process in processes)
                {
                    process.Kill();
                }
            }
        }

        /// <summary>
        /// Compares two "major.minor.patch" strings as major×10000 + minor×100 + patch and returns
        /// true only when the latest is strictly greater. For example, "v2.0.1" gives 20001 and
        /// "V1.12.5" gives 11205, so it returns true.
        /// </summary>
        public static bool NeedUpgrade(string latestVerNum, string curVerNum)
        {
            int newVerNum = 0;
            // The seven-character prefix is stripped only from the latest version; the current
            // version only loses a leading V or v.
            if (latestVerNum.StartsWith("VORTEX_")) { latestVerNum = latestVerNum.Substring(7); }
            if (latestVerNum.StartsWith("V") || latestVerNum.StartsWith("v")) { latestVerNum = latestVerNum.Substring(1); }
            if (latestVerNum.Contains("."))
            {
                string[] latestArr = latestVerNum.Split('.');
                // A version without exactly three dot-separated parts scores 0. An unparseable
                // latest version therefore never triggers an upgrade, while an unparseable current
                // version does whenever the latest parses above 0.
                if (latestArr.Length == 3)
                {
                    // Parts that are not integers make int.Parse throw; minor or patch values of
                    // 100 or more spill into the next higher position.
                    newVerNum = int.Parse(latestArr[0]) * 10000 + int.Parse(latestArr[1]) * 100 + int.Parse(latestArr[2]);
                }
            }

            int oldVerNum = 0;
            if (curVerNum.StartsWith("V") || curVerNum.StartsWith("v")) { curVerNum = curVerNum.Substring(1); }
            if (curVerNum.Contains("."))
            {
                string[] curVerNumArr = curVerNum.Split('.');
                if (curVerNumArr.Length == 3)
                {
                    oldVerNum = int.Parse(curVerNumArr[0]) * 10000 + int.Parse(curVerNumArr[1]) * 100 + int.Parse(curVerNumArr[2]);
                }
            }

            if (oldVerNum < newVerNum)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the first group whose reader was loaded from filePath, using case-sensitive string
        /// equality. FileTypeEnum.Las accepts either LAS reader type, while every other type
        /// matches only its own reader class.
        /// </summary>
        public static int SearchGroupIndex_ByFilePath(List<Group> groups, FileTypeEnum fileTypeEnum, string filePath)
        {
            for (int i = 0; i < groups.Count; i++)
            {
                Las_Liblas liblas_Reader = groups[i].mReader as Las_Liblas;
                Las_Pdal pdal_Reader = groups[i].mReader as Las_Pdal;
                Pts pts_Reader = groups[i].mReader as Pts;
                DxfPts dxfPts_Reader = groups[i].mReader as DxfPts;

                // The generic Las type checks the Liblas reader first and then the Pdal reader, so
                // either kind of reader counts for this type.
                if (fileTypeEnum == FileTypeEnum.Las)
                {
                    if (liblas_Reader != null && liblas_Reader.mMetadata.mLas_FilePath == filePath)
                    {
                        return i;
                    }
                    else if (pdal_Reader != null && pdal_Reader.mMetadata.mLas_FilePath == filePath)
                    {
                        return i;
                    }
                }
                else
                {
                    if (fileTypeEnum == FileTypeEnum.Las_Liblas && liblas_Reader != null && liblas_Reader.mMetadata.mLas_FilePath == filePath)
                    {
                        return i;
                    }
                    else if (fileTypeEnum == FileTypeEnum.Las_Pdal && pdal_Reader != null && pdal_Reader.mMetadata.mLas_FilePath == filePath)
                    {
                        return i;
                    }
                    else if (fileTypeEnum == FileTypeEnum.Pts && pts_Reader != null && pts_Reader.mMetadata.mPts_FilePath == filePath)
                    {
                        return i;
                    }
                    else if (fileTypeEnum == FileTypeEnum.DxfPts && dxfPts_Reader != null && dxfPts_Reader.mMetadata.mDxf_FilePath == filePath)
                    {
                        return i;
                    }
                }
            }
            // The failure value is looked up from the configured code map rather than fixed here,
            // so callers should compare the result against that same entry.
            return GlobalFixedConfig.mCode_Map[CodeEnum.Fail];
        }

        /// <summary>
        /// Matches the group whose reader holds this document, using reference equality, and
        /// returns the failure code when no reader does.
        /// </summary>
        public static int SearchGroupIndex_ByDoc(List<Group> groups, Document doc)
        {
            for (int i = 0; i < groups.Count; i++)
            {
                if (groups[i].mReader.mDoc == doc)
                {
                    return i;
                }
            }
            return GlobalFixedConfig.mCode_Map[CodeEnum.Fail];
        }

        public static int SearchGroupIndex_ByCombine(List<Group> groups, string combineDwg_FilePath)
        {
            for (int i = 0; i < groups.Count; i++)
            {
                // Groups without a slice picker are passed over; the first one whose combined
                // drawing path equals the given path wins.
                if (groups[i].mSlicePicker != null && groups[i].mSlicePicker.mCombineDwg_FilePath == combineDwg_FilePath)
                {
                    return i;
                }
            }
            return GlobalFixedConfig.mCode_Map[CodeEnum.Fail];
        }
    }
}
