using System;
using LANNOLOR.Amelia.SharedComponents;

namespace LANNOLOR.Amelia.Tools.ToolCommon
{
    /// <summary>
    /// Helpers shared by the tools
    /// </summary>
    public static class ToolUtil
    {
        /// <summary>
        /// Plan distance between two points, Z and M ignored.
        /// </summary>
        public static double GetDistance(PointZM pointA, PointZM pointB)
        {
            double dx = pointA.X - pointB.X;
            double dy = pointA.Y - pointB.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
