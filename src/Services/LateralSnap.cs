/*
 * Snaps the selected network nodes against a DEM raster. Cross-sections keyed by link MUID are
 * resampled against the raster cell size, thinned to one point per cell and given Z values from
 * the DEM. The nodes are then snapped using them. DoLateralSnap stores the work item, services,
 * selection, DEM layer, snap distance and level flags in fields that the later steps read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using LANNOLOR.Amelia.SharedComponents;
using Microsoft.Practices.CompositeUI;
using LANNOLOR.Amelia.Tools.Interface.Services;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using System.Windows.Forms;

namespace LANNOLOR.Amelia.Tools.Services
{
    public partial class LateralSnap : ILateralSnap 
    {
        private IMapViewAccessor _mapViewAccessor;
        private IMapViewLayers _mapViewLayerService;
        private WorkItem _workItem;
        private IDataTableContainer _dataTables;
        private List<string> _selections;
        private string _demLayer;
        private double _snapDistance;
        private bool _bUpdateGroundLevel = false;
        private bool _bUpdateInvertLevel = false;

        private Dictionary<string, INetworkConnections> _netWorkNodes;
        private Dictionary<string, INetworkConnections> _netWorkLinks;

        public bool DoLateralSnap(WorkItem workItem, bool overwrite, string demLayer, double snapDistance, bool updateInvertLevel, bool updateGroundLevel)
        {
            var selectedTableName = "msm_Node";    // msm_Link, msm_Pipe, ....
            _workItem = workItem;
            _dataTables = _workItem.Services.Get<IDataTableContainer>();
            _mapViewLayerService = _workItem.Services.Get<IMapViewLayers>();
            _mapViewAccessor = _workItem.Services.Get<IMapViewAccessor>();
            _selections = _mapViewAccessor.GetSelectedMuids(selectedTableName);   // e.g. msm_Node
            _demLayer = demLayer;
            _bUpdateGroundLevel = updateGroundLevel;
            _bUpdateInvertLevel = updateInvertLevel;
            _snapDistance = snapDistance;

            // The cross-sections are built before the empty-selection check. A null or empty
            // result is reported as unconnected nodes.
            Dictionary<string, List<PointZM>> crossSections = _ConstructCrossSections();
            if(_selections.Count <= 0)
            {
                MessageBox.Show(@"No selected mouse nodes were found. Select the corresponding nodes you want to snap and try again.",
                            Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            if (crossSections == null || crossSections.Count <= 0)
            {
                MessageBox.Show("Selected nodes are not connected.",
                            Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // interpolate all cross-sections
            crossSections = _CutCrossSectionsOnDEM(crossSections);
            // A null or empty result after the DEM step is reported as a failed snap, and nothing
            // is snapped.
            if (crossSections == null || crossSections.Count <= 0)
            {
                MessageBox.Show("Snapping could not be done.",
                            Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            _SnapNodes(crossSections);

            return true;
        }

        /// <summary>
        /// Returns the vertex next to an end of the line: the second vertex for the start, or the
        /// second-to-last for the end. The line needs at least two points. For four points with
        /// bAtEnd true, it returns index 2.
        /// </summary>
        private Point2D _GetAdjacentVertex(List<Point2D> pEdgeLine, bool bAtEnd)
        {
            int index = bAtEnd ? pEdgeLine.Count - 2 : 1;
            return pEdgeLine[index];
        }

        private Dictionary<string, List<PointZM>> _CutCrossSectionsOnDEM(Dictionary<string, List<PointZM>> pCrossSections)
        {
            Dictionary<string, List<PointZM>> crossSections = new Dictionary<string, List<PointZM>>();

            // The DEM is read here, before dx is taken from the layer service; the grid mapping in
            // the trim step uses the same GetDx value.
            _mapViewLayerService.ReadFile(_demLayer, 1, 0);
            double dx = _mapViewLayerService.GetDx;
            foreach (string linkMUID in pCrossSections.Keys)
            {
                List<PointZM> cSection = pCrossSections[linkMUID];
                // Gives about 100 samples per cell length. A 50 m section on 5 m cells gives
                // 100*50/5 = 1000 points, and a result below 1 is raised to 1. Convert.ToInt32
                // rounds rather than truncates.
                int num = Convert.ToInt32(100 * _Length(cSection) / dx);
                if (num < 1) num = 1;
                List<PointZM> disSection = CrossSectionUtils.GetMDiscretizedLine(cSection, num);

                // Trimming before Z extraction leaves at most one sample per DEM cell.
                _TrimRedundantPoints(disSection);
                CrossSectionUtils.ExtractZValues(_mapViewLayerService, disSection, false);
                crossSections[linkMUID] = disSection;
            }

            return crossSections;
        }

        /// <summary>
        /// Sums planar segment lengths, ignoring Z. (0,0) to (3,4) gives 5, and fewer than two
        /// points give 0.
        /// </summary>
        private double _Length(List<PointZM> list)
        {
            double length = 0;
            for (int i = 1; i < list.Count; i++)
            {
                length += Math.Sqrt((list[i - 1].X - list[i].X) * (list[i - 1].X - list[i].X) + (list[i - 1].Y - list[i].Y) * (list[i - 1].Y - list[i].Y));
            }
            return length;
        }

        /// <summary>
        /// This algorithm will remove duplicated points
        /// Note: this is a in-place algorithm.
        /// </summary>
        private void _TrimRedundantPoints(List<PointZM> pSegmentedLine)
        {
            // Points are visited from halfNum-1 down to 0, then from halfNum to the end, sharing
            // one set of seen cells. The first point seen in a cell is kept. With 5 points,
            // halfNum is 2 and the order is 1, 0, 2, 3, 4.
            int totalNum = pSegmentedLine.Count;
            int halfNum = totalNum / 2;

            List<int> removeIndexes = new List<int>();
            // Contains is a linear search, so trimming is quadratic in the number of points.
            List<Point> gridPoints = new List<Point>();
            // firstly trim negative indexes
            for (int i = halfNum - 1; i >= 0; i--)
            {
                PointZM point = pSegmentedLine[i];
                Point grid = _MapToGridCoor(point);
                if (gridPoints.Contains(grid))
                {
                    removeIndexes.Add(i);
                }
                else
                {
                    gridPoints.Add(grid);
                }
            }

            // then trim positive indexes
            for (int i = halfNum; i < totalNum; i++)
            {
                PointZM point = pSegmentedLine[i];
                Point grid = _MapToGridCoor(point);
                if (gridPoints.Contains(grid))
                {
                    removeIndexes.Add(i);
                }
                else
                {
                    gridPoints.Add(grid);
                }
            }

            // Indexes are removed from highest to lowest, so each RemoveAt leaves the positions of
            // the pending indexes unchanged.
            removeIndexes.Sort();
            removeIndexes.Reverse();

            foreach (int index in removeIndexes)
            {
                pSegmentedLine.RemoveAt(index);
            }
        }

        /// <summary>
        /// The raster cell of the point, counted in cell sizes from the origin. For example, with
        /// 0.5 m cells, 0.7 maps to 1 and -0.2 to -1.
        /// </summary>
        private Point _MapToGridCoor(PointZM pPointMapCoor)
        {
            Point pointTemp = new Point();
            pointTemp.X = (int)Math.Floor(pPointMapCoor.X / _mapViewLayerService.GetDx);
            pointTemp.Y = (int)Math.Floor(pPointMapCoor.Y / _mapViewLayerService.GetDx);
            return pointTemp;
        }

        /// <summary>
        /// Planar distance; (1,1) and (4,5) are 5 apart.
        /// </summary>
        private double _GetDistance(Point2D pointA, Point2D pointB)
        {
            double dx = pointA.X - pointB.X;
            double dy = pointA.Y - pointB.Y;
            return Math.Sqrt(dx*dx + dy*dy);
        }
    }
}
