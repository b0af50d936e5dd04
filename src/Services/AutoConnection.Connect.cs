using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.DataModule.Services.DataSource.DataTypes;
using LANNOLOR.Amelia.SharedComponents;

namespace LANNOLOR.Amelia.Tools.Services
{
    public partial class AutoConnection
    {
        /// <summary>
        /// Search radius type that joins a from node to every to node within the radius; any other
        /// value joins it to the nearest one only.
        /// </summary>
        public const string SearchAllWithinRadius = "All";

        /// <summary>
        /// Joins each from node to the nearest to node within the search radius, or to every one
        /// within it, unless the two are linked already. Returns the MUIDs of the new links.
        /// </summary>
        private List<string> _ConnectNodes()
        {
            List<string> newLinks = new List<string>();
            List<msm_Node> nodes = _GetNodes();
            if (nodes == null || nodes.Count == 0)
            {
                MessageBox.Show(Properties.Resources.AutoConnector_NoNodes, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return newLinks;
            }
            List<msm_Node> fromNodes = _ExtractNodes(nodes, _FromNodes, _ToNodes);
            List<msm_Node> toNodes = _ExtractNodes(nodes, _ToNodes, _FromNodes);
            if (fromNodes.Count == 0)
            {
                MessageBox.Show(Properties.Resources.AutoConnector_NoFrom, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return newLinks;
            }
            if (toNodes.Count == 0)
            {
                MessageBox.Show(Properties.Resources.AutoConnector_NoTo, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return newLinks;
            }

            IMUTable linkTable = _dataTables[_LinkType];
            List<string> existingMUIDs = linkTable.GetMUIDs();
            bool connectAll = string.Equals(_SearchRadiousType, SearchAllWithinRadius, StringComparison.OrdinalIgnoreCase);
            int iNewIDNumber = 1;
            // Links made in this run, under both directions, as the snapshot in _LinkExists does not hold them.
            var madeLinks = new HashSet<string>();

            foreach (msm_Node fromNode in fromNodes)
            {
                Point2D fromPoint = GeoAPIHelper.GetPointFromWKB(fromNode.GeometryWKB);
                var inRadius = toNodes
                    .Where(n => n.MUID != fromNode.MUID)
                    .Select(n => new { Node = n, Point = GeoAPIHelper.GetPointFromWKB(n.GeometryWKB) })
                    .Select(n => new { n.Node, n.Point, Distance = Math.Sqrt((n.Point.X - fromPoint.X) * (n.Point.X - fromPoint.X) + (n.Point.Y - fromPoint.Y) * (n.Point.Y - fromPoint.Y)) })
                    .Where(n => n.Distance <= _SearchRadious)
                    .OrderBy(n => n.Distance)
                    .ToList();
                if (!connectAll)
                    inRadius = inRadius.Take(1).ToList();

                foreach (var toNode in inRadius)
                {
                    if (_LinkExists(fromNode.MUID, toNode.Node.MUID) || madeLinks.Contains(fromNode.MUID + "|" + toNode.Node.MUID))
                        continue;
                    madeLinks.Add(fromNode.MUID + "|" + toNode.Node.MUID);
                    madeLinks.Add(toNode.Node.MUID + "|" + fromNode.MUID);
                    string sMUID = _GetNextMUID(ref iNewIDNumber, existingMUIDs);
                    existingMUIDs.Add(sMUID);
                    double dLevel = Convert.ToDouble(fromNode.InvertLevel) + _LevelOffset;
                    _CreateLink(linkTable, new List<Point2D> { fromPoint, toNode.Point }, dLevel, ref sMUID, fromNode.MUID, toNode.Node.MUID);
                    newLinks.Add(sMUID);
                }
            }
            return newLinks;
        }
    }
}
