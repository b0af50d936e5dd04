using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.SharedComponents;

namespace LANNOLOR.Amelia.Tools.Services
{
    public partial class LateralSnap
    {
        private static readonly string[] _linkTables = { "msm_Link", "msm_Weir", "msm_Orifice", "msm_CurbInlet" };

        /// <summary>
        /// For each selected node with a link: a straight section through the node, across the
        /// direction in which the link leaves it, _snapDistance to each side. Keyed by the node's
        /// MUID; nodes without a link are left out.
        /// </summary>
        private Dictionary<string, List<PointZM>> _ConstructCrossSections()
        {
            Dictionary<string, List<PointZM>> crossSections = new Dictionary<string, List<PointZM>>();
            _netWorkNodes = _dataTables.DataSource.GetNetworkLinksFromNodes();
            _netWorkLinks = _dataTables.DataSource.GetNetworkLinks(null);
            IMUGeomTable nodeTable = (IMUGeomTable)_dataTables["msm_Node"];

            foreach (string nodeMUID in _selections)
            {
                INetworkConnections connections;
                if (!_netWorkNodes.TryGetValue(nodeMUID, out connections))
                    continue;

                // A link that starts at the node leaves it towards its second vertex; one that
                // ends at the node, towards its second-to-last vertex.
                string linkMUID = connections.DownstreamFeatures.FirstOrDefault();
                bool bAtEnd = linkMUID == null;
                if (bAtEnd)
                    linkMUID = connections.UpstreamFeatures.FirstOrDefault();
                List<Point2D> linkLine = linkMUID == null ? null : _GetLinkLine(linkMUID);
                if (linkLine == null || linkLine.Count < 2)
                    continue;

                Point2D node = nodeTable.GetPosition(nodeMUID);
                Point2D adjacent = _GetAdjacentVertex(linkLine, bAtEnd);
                double length = _GetDistance(node, adjacent);
                if (length <= 0)
                    continue;

                // Unit normal to the link direction.
                double nx = -(adjacent.Y - node.Y) / length;
                double ny = (adjacent.X - node.X) / length;
                crossSections[nodeMUID] = new List<PointZM>
                {
                    new PointZM { X = node.X - nx * _snapDistance, Y = node.Y - ny * _snapDistance },
                    new PointZM { X = node.X + nx * _snapDistance, Y = node.Y + ny * _snapDistance }
                };
            }
            return crossSections;
        }

        /// <summary>
        /// Moves each node to the lowest point of its section that lies on DEM data; its invert
        /// level becomes that level and its ground level the highest on the section, where those
        /// are asked for. A section without DEM data leaves its node as it is.
        /// </summary>
        private void _SnapNodes(Dictionary<string, List<PointZM>> crossSections)
        {
            IMUGeomTable nodeTable = (IMUGeomTable)_dataTables["msm_Node"];
            float fNoData = Convert.ToSingle(_mapViewLayerService.GetDeleteValue);

            _dataTables.BeginTransaction();
            try
            {
                foreach (KeyValuePair<string, List<PointZM>> section in crossSections)
                {
                    List<PointZM> points = section.Value.Where(p => _mapViewLayerService.GetCellValue(p.X, p.Y) != fNoData).ToList();
                    if (points.Count == 0)
                        continue;

                    PointZM lowest = points.OrderBy(p => p.Z).First();
                    nodeTable.SetPosition(section.Key, new Point2D(lowest.X, lowest.Y));
                    if (_bUpdateInvertLevel)
                        nodeTable.SetValueByCommand(section.Key, "InvertLevel", lowest.Z.ToString(CultureInfo.InvariantCulture));
                    if (_bUpdateGroundLevel)
                        nodeTable.SetValueByCommand(section.Key, "GroundLevel", points.Max(p => p.Z).ToString(CultureInfo.InvariantCulture));
                }
            }
            finally
            {
                _dataTables.EndTransaction();
            }
        }

        private List<Point2D> _GetLinkLine(string linkMUID)
        {
            foreach (string tableName in _linkTables)
            {
                IMUTable linkTable = _dataTables[tableName];
                if (linkTable.IsMUIDExist(linkMUID))
                    return GeoAPIHelper.GetLinePointsFromWKB(((IMUGeomData)linkTable.Get(linkMUID, false, true)).GeometryWKB);
            }
            return null;
        }
    }
}
