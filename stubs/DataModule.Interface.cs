// Stand-in for the host's data module interfaces (the model database as tables of rows keyed by
// MUID), which cannot be had here. Only the members that the module and its views call.
using System.Collections.Generic;
using GeoAPI.Geometries;
using LANNOLOR.Amelia.Infrastructure.Interface.Services;
using LANNOLOR.Amelia.SharedComponents;

namespace LANNOLOR.Amelia.DataModule.Interface.Services
{
    public interface IMUData
    {
        string MUID { get; set; }
    }

    public interface IMUGeomData : IMUData
    {
        byte[] GeometryWKB { get; set; }
    }

    /// <summary>What lies up- and downstream of a node or link.</summary>
    public interface INetworkConnections
    {
        List<string> UpstreamFeatures { get; }
        List<string> DownstreamFeatures { get; }
    }

    public interface IScenarioManager
    {
        List<string> GetScenarios();
    }

    public interface IDataSource
    {
        IScenarioManager ScenarioManager { get; }
        void ExecuteSqlReader(string sql, Dictionary<string, object> parameters);
        bool Read();
        int FieldCount { get; }
        string GetName(int index);
        object GetValue(int index);
        string GetString(int index);
        int RecordsAffected { get; }
        void CloseSqlReader();
        Dictionary<string, INetworkConnections> GetNetworkLinks(List<string> links);
        Dictionary<string, INetworkConnections> GetNetworkLinksFromNodes();
        void SetValuesOfActive(string tableName, string muid, Dictionary<string, object> values);
        void CloneDatabase(string fileName);
    }

    public interface IDataTableContainer
    {
        IMUTable this[string tableName] { get; }
        IMUTable GetTable(string tableName);
        IMUTable GetCSTable(string tableName);
        IDataSource DataSource { get; }
        IAmlUndoRedoManager UndoRedoManager { get; }
        void BeginTransaction();
        void EndTransaction();
    }

    public interface IMUTable
    {
        string TableName { get; }
        IDataTableContainer DataTables { get; }
        List<string> GetMUIDs();
        IMUData Get(string muid, bool forEdit, bool withGeometry);
        bool IsMUIDExist(string muid);
        bool IsMuidExistInActive(string muid);
        string GetString(string muid, string column);
        double? GetDouble(string muid, string column, bool nullIfMissing);
        int? GetInt(string muid, string column);
        List<string> GetDistinctStrings(string column, bool ordered);
        List<string> GetDistinctStringsFilteredOrder(string column, string filterColumn, string filterValue, bool ordered);
        Dictionary<string, string> GetMuidStringFieldsWhereOrder(string column, string where, string orderBy);
        string GetNearestConditionalMUID(double x, double y, double maxDistance, int netTypeNo, List<string> candidates, string where, int count);
        void SetValueByCommand(string muid, string column, string value, object undoGroup = null, bool notify = true, bool validate = false, object tag = null);
        bool InsertByCommand(ref string muid, List<Point2D> geometry, Dictionary<string, object> values, object undoGroup = null, bool notify = false, bool validate = false);
        IMUData CreateRowData(List<Point2D> geometry);
        void Insert(IMUData data);
        void MultiDeleteByCommand(List<string> muids);
        void MultiDelete(List<string> muids, bool notify);
    }

    public interface IMUGeomTable : IMUTable
    {
        Point2D GetPosition(string muid);
        IGeometry GetGeometryEx(string muid);
        void SetPosition(string muid, Point2D position);
    }

    public interface IMSMCatchmentTable : IMUGeomTable
    {
        string GetNearestMUID(double x, double y, double maxDistance, List<string> candidates);
    }

    public interface IMSSelectionTable : IMUTable
    {
        void SaveSelection(string selectionId, string tableName, List<string> muids);
    }

    public interface IMConfigurationTable : IMUTable
    {
    }

    public interface IMSMHDProjectTable : IMUTable
    {
        string GetErrorLogFileName(string projectFolder);
        string GetSummaryFileName(string projectFolder);
    }

    public interface IMSMRRProjectTable : IMUTable
    {
        string GetErrorLogFileName(string projectFolder);
        string GetSummaryFileName(string projectFolder);
    }

    public interface IConnectLineTable
    {
        IMUData CreateRowData(List<Point2D> points, string muid, string targetId);
    }
}

namespace LANNOLOR.Amelia.DataModule.Services.DataSource.DataTypes
{
    using LANNOLOR.Amelia.DataModule.Interface.Services;

    /// <summary>A row of a table: its MUID, geometry and the other column values.</summary>
    public class MUGeomData : IMUGeomData
    {
        public MUGeomData()
        {
            Values = new Dictionary<string, object>();
        }

        public string MUID { get; set; }
        public byte[] GeometryWKB { get; set; }
        public Dictionary<string, object> Values { get; private set; }
    }

    public class msm_Node : MUGeomData
    {
        public object TypeNo { get; set; }
        public short? NetTypeNo { get; set; }
        public object InvertLevel { get; set; }
    }

    public class msm_Link : MUGeomData
    {
        public string _FromNodeID { get; set; }
        public string _ToNodeID { get; set; }
    }
}
