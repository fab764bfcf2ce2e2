// using scan_match.Support;
using System.Collections.Generic;

namespace scan_match.Data
{
    public class Station
    {
        public readonly string id;
        public readonly string roomId;
        public readonly string stage;
        public readonly List<string> mainWallIds;
        public readonly List<string> dryWallIds;
        public readonly double[] location;

        /// <summary>
        /// The readonly fields stop reassignment only. The lists and the location array are stored
        /// by reference, so their contents can still change through any holder of the same objects.
        /// </summary>
        public Station
            (
                string id,
                string roomId,
                string stage,
                List<string> mainWallIds,
                List<string> dryWallIds,
                double[] location
            )
        {
            this.id = id;
            this.roomId = roomId;
            this.stage = stage;
            this.mainWallIds = mainWallIds;
            this.dryWallIds = dryWallIds;
            this.location = location;
        }
    }
}
