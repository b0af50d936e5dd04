using System.Collections.Generic;
using LANNOLOR.Amelia.SharedComponents;
using LANNOLOR.Amelia.Tools.Services;
using Microsoft.Practices.CompositeUI;

namespace LANNOLOR.Amelia.Tools.Interface.Services
{
    /// <summary>
    /// Map bookmarks
    /// </summary>
    public interface IBookmarkToolService
    {
        void AddBookmark();
        void ShowForm();
        Rectangle GetBookmark(string bookmark);
    }

    /// <summary>
    /// Shows connected and disconnected catchments and loads
    /// </summary>
    public interface ICatchmentUtils
    {
        void SelectLoadsConnectInfo(WorkItem WorkItem, bool connected);
        void SelectCatchmentsConnectInfo(WorkItem WorkItem, bool connected);
    }

    /// <summary>
    /// Connects load points, stations and water demands to the network
    /// </summary>
    public interface IGeocoding
    {
        void geocodeLoadPoints(WorkItem workItem, int netWorkType, double maxDistNode, int connectionType, double maxDiaPipe, string itemBaseSQL);
        void geocodeStations(WorkItem workItem, int netWorkType, double maxDistNode, int connectionType, double maxDiaPipe, string itemBaseSQL);
        void geocodeDemand(WorkItem workItem, int networkType, double maxDistNode, int connectionType, double maxDiaPipe, string targetPipeMuid, string itemSQL);
    }

    /// <summary>
    /// Slope and length of catchments
    /// </summary>
    public interface ICatchmentSlope
    {
        int CalculateSlopeLength(WorkItem workItem, bool overwrite, double minSlope, int direction, string layer, string sRasterFile, int itemNo);
    }

    /// <summary>
    /// Sequential labeling of nodes and links
    /// </summary>
    public interface IAutoLabeling
    {
        string FormatLabel(string prefix, int number, int digits, string suffix);
        int ProcessLabeling(WorkItem workItem, bool overwrite, int layer, string exampleText, string labelPrefix, string labelSuffix, int startNumber, int minimumDigit);
        List<string> _LabelNodesOrLinks();
    }

    /// <summary>
    /// Automatic connection of nodes
    /// </summary>
    public interface IAutoConnection
    {
        void setFromNodes(int fromNodes);
        void setToNodes(int toNodes);
        void setLinkType(string linkType);
        void setSearcRadiousType(string searchRadiousType);
        void setSearchRadius(double searchRadious);
        void setLinkPrefix(string linkPrefix);
        void setLevelOffset(double levelOffset);
        int processConnector(WorkItem workItem, bool overwrite);
    }

    /// <summary>
    /// Cross section generation from a DEM
    /// </summary>
    public interface ICrsGeneration
    {
        int CrsPoints { get; set; }
        double WallHeight { get; set; }
        double MaxSegmentLength { get; set; }
        double DepthSlot { get; set; }
        CrsGeneration.CrsSegmentationMethod SegmentationMethod { get; set; }
        int PointsPerCrs { get; set; }
        string DemLayer { get; set; }
        string CrsShapes { get; set; }
        bool UpdateLinks { get; set; }
        bool CreateSlot { get; set; }
        bool GenerateCrs(WorkItem workItem, bool overwrite);
    }

    /// <summary>
    /// Lateral snapping of nodes to the lowest DEM point
    /// </summary>
    public interface ILateralSnap
    {
        bool DoLateralSnap(WorkItem workItem, bool overwrite, string demLayer, double snapDistance, bool updateInvertLevel, bool updateGroundLevel);
    }

    /// <summary>
    /// Imperviousness of catchments
    /// </summary>
    public interface ICatchmentProcessing
    {
        void UpdateImpTable(WorkItem workItem, double dImpervious, int modelType);
        void Imperviousnes(WorkItem workItem, Dictionary<string, double> landUseLayers, Dictionary<string, List<double>> compList = null);
    }
}
