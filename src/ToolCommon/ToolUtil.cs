using System;
using System.Diagnostics;
using System.IO;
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

        /// <summary>
        /// Opens a file with the program associated with it: xdg-open on Unix, where Mono starts no
        /// viewer for a file name, else the shell as Process.Start does.
        /// </summary>
        public static void OpenFile(string fileName)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start("xdg-open", "\"" + Path.GetFullPath(fileName) + "\"");
            else
                Process.Start(fileName);
        }
    }
}
