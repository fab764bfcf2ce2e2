// using scan_match.Support;
using System.Collections.Generic;

namespace scan_match.Data
{
    public class Room
    {
        private readonly string id;
        private readonly List<double[]> contours;
        private readonly string name;
        private readonly string apartmentId;
        /// <summary>
        /// The contours list is kept by reference, so later changes the caller makes to that list
        /// are seen through this room as well.
        /// </summary>
        public Room(string id, List<double[]> contours, string name, string apartmentId)
        {
            this.id = id;
            this.contours = contours;
            this.name = name;
            this.apartmentId = apartmentId;
        }
    }
}
