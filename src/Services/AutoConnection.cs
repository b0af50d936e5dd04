using System;
using System.Collections.Generic;
using LANNOLOR.Amelia.Tools.Interface.Services;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.MapView.Interface.Services;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Commands;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.Tools.Interface;
using LANNOLOR.Amelia.DataModule.Services.DataSource.DataTypes;
using System.Windows.Forms;
using LANNOLOR.Amelia.DataModule.Services.DataSource;
using LANNOLOR.Amelia.SharedComponents;
using GeoAPI.Geometries;

namespace LANNOLOR.Amelia.Tools.Services
{
    /// <summary>
    /// class for Auto Connection
    /// </summary>
    public partial class AutoConnection : IAutoConnection
    {
        private IMapViewAccessor _mapLayerService;
        private WorkItem _workItem;
        private IDataTableContainer _dataTables;
        private int _FromNodes;
        private int _ToNodes;
        private string _LinkType;
        private string _SearchRadiousType;
        private double _SearchRadious;
        private string _LinkPrefix;
        private double _LevelOffset;
        Dictionary<string, INetworkConnections> _netWorkLinks;
        Dictionary<string, INetworkConnections> _netWorkLinksFromNodes;

        /// <summary>
        /// Sets nodes from to
        /// </summary>
        /// <param name="fromNodes">from nodes</param>
        public void setFromNodes(int fromNodes)
        {
            _FromNodes = fromNodes;
        }

        /// <summary>
        /// Sets nodes to to
        /// </summary>
        /// <param name="toNodes">to nodes</param>
        public void setToNodes(int toNodes)
        {
            _ToNodes = toNodes;
        }

        /// <summary>
        /// Sets typle of link
        /// </summary>
        /// <param name="linkType">link type</param>
        public void setLinkType(string linkType)
        {
            _LinkType = linkType;
        }

        /// <summary>
        /// Sets type of search radios
        /// </summary>
        /// <param name="searchRadiousType">radios type</param>
        public void setSearcRadiousType(string searchRadiousType)
        {
            _SearchRadiousType = searchRadiousType;
        }

        /// <summary>
        /// Sets search radius
        /// </summary>
        /// <param name="searchRadious">search radius</param>
        public void setSearchRadius(double searchRadious)
        {
            _SearchRadious = searchRadious;
        }

        /// <summary>
        /// Sets type of link pregix
        /// </summary>
        /// <param name="linkPrefix">prefix of link</param>
        public void setLinkPrefix(string linkPrefix)
        {
            _LinkPrefix = linkPrefix;
        }

        /// <summary>
        /// Sets level offset
        /// </summary>
        /// <param name="levelOffset">level offset</param>
        public void setLevelOffset(double levelOffset)
        {
            _LevelOffset = levelOffset;
        }

        /// <summary>
        /// Processing connector
        /// </summary>
        /// <param name="workItem">critical work item</param>
        /// <param name="overwrite">overwrite or not</param>
        /// <returns>
        ///		<c>< 0 </c> : successful processing;<para/>
        ///		<c>> 0 </c>: problems occur during processing<para/>
        ///		<c>=-1</c>: user cancel processing<para/>
        /// </returns>
        public int processConnector(WorkItem workItem, bool overwrite)
        {
            // Each call rebinds the services and caches to this work item, so the setters must
            // have been called before, not the work item swapped afterwards.
            _dataTables = workItem.Services.Get<IDataTableContainer>();
            _mapLayerService = workItem.Services.Get<IMapViewAccessor>();
            _workItem = workItem;
            // The transaction opens before the link caches are read and is closed in the finally
            // block, so any exception from connecting or saving still ends it.
            _dataTables.BeginTransaction();
            // Both link maps are snapshots taken once per run; _ConnectNodes keeps the links it
            // makes itself.
            _netWorkLinks = _dataTables.DataSource.GetNetworkLinks(null);
            _netWorkLinksFromNodes = _dataTables.DataSource.GetNetworkLinksFromNodes();
            try
            {
                List<string> selectedLinks = _ConnectNodes();

                // Set up Link Node Selection:
                if (selectedLinks.Count > 0)
                {
                    IMUTable selectionTable = _dataTables["m_Selection"];
                    // Selection names are tried from suffix 1 upwards until one is free, e.g. with
                    // "X1" and "X2" in use the new one is "X3".
                    int i = 1;
                    string selectionName = Properties.Resources.AutoConnector_Selection;
                    string newTypeName = string.Format("{0}{1}", selectionName, i);
                    // Find RSName name that is not already in use by checking against list of used strings:
                    List<string> RSNames = selectionTable.GetDistinctStrings("SelectionID", true);
                    while (RSNames.Contains(newTypeName))
                    {
                        i++;
                        newTypeName = string.Format("{0}{1}", selectionName, i);
                    }
                    // Create selection and add to Selections
                    ((IMSSelectionTable)selectionTable).SaveSelection(newTypeName, _LinkType, selectedLinks);
                    MessageBox.Show(newTypeName + Properties.Resources.AutoConnector_Addendum, Application.ProductName);
                }
                else
                {
                    MessageBox.Show(Properties.Resources.AutoConnector_NoNewConnections, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            finally
            {
                _dataTables.EndTransaction();
            }
            // Always returns 0, both when links were made and when none were.
            return 0;
        }

        #region private

        /// <summary>
        /// Get ids of node selected by type
        /// </summary>
        /// <param name="lstNodes">list of nodes</param>
        /// <param name="iInclude">type to be included. if -1 not check the condition</param>
        /// <param name="iExclude">type to be excluded. if -1 not check the condition</param>
        /// <returns>list of selected nodes</returns>
        private List<msm_Node> _ExtractNodes(List<msm_Node> lstNodes, int iInclude, int iExclude)
        {
            // Zero and negative values both mean "no filter", not only -1; with neither filter set
            // the input list itself is returned, not a copy.
            if (iInclude <= 0 && iExclude <= 0)
            {
                return lstNodes;
            }
            List<msm_Node>  result= new List<msm_Node>();
            // Include takes precedence: when both are positive the exclude value is ignored.
            if (iInclude <= 0 )
            { //exclude is not -1
                foreach (msm_Node node in lstNodes)
                {
                    // Nodes with no network type are kept when excluding, but dropped when
                    // including.
                    if (node.NetTypeNo != iExclude || node.NetTypeNo.HasValue == false)
                    {
                        result.Add(node);
                    }
                }
            }
            else
            {
                foreach (msm_Node node in lstNodes)
                {
                    if (node.NetTypeNo == iInclude && node.NetTypeNo.HasValue)
                    {
                        result.Add(node);
                    }
                }
            }
            return result;
        }

        private List<msm_Node> _ExtractNodesByPrefix(List<msm_Node> lstNodes, string sInclude, string sExclude)
        {
            List<msm_Node> result = new List<msm_Node>();
            // Matching is a case-insensitive prefix test on the MUID; with no include string the
            // exclude string must be non-null, otherwise ToLower throws.
            if (sInclude == null || sInclude == string.Empty)
            {
                string sExLower = sExclude.ToLower();
                foreach (msm_Node node in lstNodes)
                {
                    if (!node.MUID.ToLower().StartsWith(sExLower))
                    {
                        result.Add(node);
                    }
                }
            }
            else
            {
                string sInLower = sInclude.ToLower();
                foreach (msm_Node node in lstNodes)
                {
                    if (node.MUID.ToLower().StartsWith(sInLower))
                    {
                        result.Add(node);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Only node types 1, 2 and 4 are returned, as lightweight copies holding MUID, geometry,
        /// network type and invert level.
        /// </summary>
        private List<msm_Node> _GetNodes()
        {
            List<short> TypeFilter = new List<short>(
                    new short[] { 1, 2, 4 });
            List<msm_Node> retVal = new List<msm_Node>();
            // Get all node muids:
            List<string> muidList = _dataTables["msm_Node"].GetMUIDs();
            foreach (string muid in muidList)
            {
                // Get muid data object:
                msm_Node aNode = _dataTables["msm_Node"].Get(muid, false, true) as msm_Node;
                // One node with a null type aborts the whole scan and returns null, so callers
                // must handle null as well as an empty list.
                object typeNo = aNode.TypeNo;
                // Check for NULL:
                if (Convert.IsDBNull(typeNo))
                    return null;

                short iTypeNo = Convert.ToInt16(typeNo);
                if (TypeFilter.Contains(iTypeNo))
                {
                    msm_Node tmpnode = new msm_Node();
                    tmpnode.MUID = muid;
                    tmpnode.GeometryWKB = aNode.GeometryWKB;
                    object netTypeNo = aNode.NetTypeNo;
                    // Check for NULL:
                    if (!Convert.IsDBNull(netTypeNo))
                        tmpnode.NetTypeNo = Convert.ToInt16(netTypeNo);

                    object invertLevel = aNode.InvertLevel;
                    // A missing invert level becomes NaN rather than 0, so any arithmetic with it
                    // propagates NaN.
                    tmpnode.InvertLevel = Convert.IsDBNull(invertLevel) ? double.NaN : Convert.ToDouble(invertLevel);

                    retVal.Add(tmpnode);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Two nodes count as linked when any link attached to the from node, upstream or
        /// downstream, lists the to node at either end; direction is ignored.
        /// </summary>
        private bool _LinkExists(string fromNode, string toNode)
        {
            INetworkConnections fNetConn;
            INetworkConnections tmpNet;
            // A node absent from the map leaves fNetConn null and the method returns false.
            this._netWorkLinksFromNodes.TryGetValue(fromNode, out fNetConn);
            if (fNetConn != null)
            {
                if (fNetConn.DownstreamFeatures != null)
                { 
                    foreach (string link in fNetConn.DownstreamFeatures)
                    {
                        if (_netWorkLinks.TryGetValue(link, out tmpNet) && tmpNet != null)
                        {
                            if (tmpNet.DownstreamFeatures.Contains(toNode))
                                return true;
                            if (tmpNet.UpstreamFeatures.Contains(toNode))
                                return true;
                        }
                    }
                }
                if (fNetConn.UpstreamFeatures != null)
                {
                    foreach (string link in fNetConn.UpstreamFeatures)
                    {
                        if (_netWorkLinks.TryGetValue(link, out tmpNet) && tmpNet != null)
                        {
                            if (tmpNet.DownstreamFeatures.Contains(toNode))
                                return true;
                            if (tmpNet.UpstreamFeatures.Contains(toNode))
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Create link for connecting
        /// </summary>
        /// <param name="dataTable">point to line table</param>
        /// <param name="polyline">list of point </param>
        /// <param name="dLevel">level of node</param>
        /// <param name="sMUID">muid of link</param>
        /// <param name="fromMUID">from node muid</param>
        /// <param name="toMUID">to node muid</param>
        private void _CreateLink(
            IMUTable dataTable,
            List<Point2D> polyline,
            double dLevel,
            ref string sMUID,
            string fromMUID,
            string toMUID)
        {
            // The level column depends on the table passed in: invert level for curb inlets and
            // orifices, crest level for weirs; for any other table the key is the empty string.
            string sPrefix = "";
            switch (dataTable.TableName)
            {
                case "msm_CurbInlet":
                case "msm_Orifice":
                    sPrefix = "InvertLevel";
                    break;
                case "msm_Weir":
                    sPrefix = "CrestLevel";
                    break;
            }

            // The row is always inserted into the configured link type table, not the table passed
            // in, which only chooses the level column.
            dataTable = _dataTables[_LinkType];

            dataTable.InsertByCommand(
                 ref sMUID,              //muid
                 polyline,         //
                 new Dictionary<string, object>{ //key, value pairs to store
                                                { "_FromNodeID", fromMUID}, 
                                                { "_ToNodeID", toMUID },
                                                { sPrefix, dLevel}},
                 null,false, false);
        }

        /// <summary>
        /// Advances the caller's counter past taken IDs, e.g. prefix "L" with 5 and "L5","L6" taken
        /// gives "L7" and leaves the counter at 7.
        /// </summary>
        private string _GetNextMUID(ref int iNewIDNumber, List<string> lstExistingMUID)
        {
            string retVal = _LinkPrefix + iNewIDNumber.ToString();
            while (lstExistingMUID.Contains(retVal))
            {
                iNewIDNumber++;
                retVal = _LinkPrefix + iNewIDNumber.ToString();
            }
            return retVal;
        }
        #endregion
    }
}
