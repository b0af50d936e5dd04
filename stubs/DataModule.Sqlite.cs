// Stand-in for the host's model database (data module), which cannot be had here: a SQLite file
// through Mono.Data.Sqlite with one table per name the module uses, MUID as key and geometry as
// WKB in a "geometry" column, created when missing. SQL that the module passes in runs as
// written; ST_Covers is registered as a SQLite function computed with NetTopologySuite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using GeoAPI.Geometries;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.DataModule.Services.DataSource;
using LANNOLOR.Amelia.DataModule.Services.DataSource.DataTypes;
using LANNOLOR.Amelia.Infrastructure.Interface.Services;
using LANNOLOR.Amelia.SharedComponents;
using Mono.Data.Sqlite;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace LANNOLOR.Amelia.DataModule
{
    /// <summary>The open model database: its tables by name.</summary>
    public class DataTableContainer : IDataTableContainer, IAmlUndoRedoManager
    {
        /// <summary>Each table with its columns besides MUID; geometry tables have "geometry".</summary>
        public static readonly Dictionary<string, string> Schema = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "msm_Node", "geometry BLOB, TypeNo INTEGER, NetTypeNo INTEGER, InvertLevel DOUBLE, GroundLevel DOUBLE, Diameter DOUBLE, Active INTEGER DEFAULT 1" },
            { "msm_Link", "geometry BLOB, _FromNodeID TEXT, _ToNodeID TEXT, TypeNo INTEGER, NetTypeNo INTEGER, Diameter DOUBLE, CrsID TEXT, UpLevel DOUBLE, DwLevel DOUBLE, Active INTEGER DEFAULT 1" },
            { "msm_Weir", "geometry BLOB, _FromNodeID TEXT, _ToNodeID TEXT, NetTypeNo INTEGER, CrestLevel DOUBLE, Active INTEGER DEFAULT 1" },
            { "msm_Orifice", "geometry BLOB, _FromNodeID TEXT, _ToNodeID TEXT, NetTypeNo INTEGER, InvertLevel DOUBLE, Active INTEGER DEFAULT 1" },
            { "msm_CurbInlet", "geometry BLOB, _FromNodeID TEXT, _ToNodeID TEXT, NetTypeNo INTEGER, InvertLevel DOUBLE, Active INTEGER DEFAULT 1" },
            { "msm_Catchment", "geometry BLOB, ModelAImpArea DOUBLE, ModelBMIFlat DOUBLE, ModelBSlope DOUBLE, ModelBLength DOUBLE, Active INTEGER DEFAULT 1" },
            { "msm_CatchCon", "CatchID TEXT, TypeNo INTEGER, NodeID TEXT, LinkID TEXT, Active INTEGER DEFAULT 1" },
            { "msm_LoadPoint", "geometry BLOB, LoadConnectionTypeNo INTEGER, NodeID TEXT, LinkID TEXT, Active INTEGER DEFAULT 1" },
            { "msm_LoadPointConnection", "LoadPointID TEXT, Active INTEGER DEFAULT 1" },
            { "m_Station", "geometry BLOB, LocationType INTEGER, LocationID TEXT, Active INTEGER DEFAULT 1" },
            { "m_StationCon", "StationID TEXT, Active INTEGER DEFAULT 1" },
            { "m_Selection", "SelectionID TEXT, TableName TEXT, ItemMUID TEXT" },
            { "msm_SWQPollutant", "CatchmentID TEXT, MethodNo INTEGER, ComponentID TEXT, FRCConc DOUBLE" },
            { "ms_CRS", "TypeNo INTEGER" },
            { "ms_CRSD", "CrsID TEXT, Sqn INTEGER, HX DOUBLE, WZ DOUBLE" },
            { "m_Configuration", "valueint INTEGER, valuestring TEXT" },
            { "msm_HDProject", "ErrorLogFile TEXT, SummaryFile TEXT" },
            { "msm_RRProject", "ErrorLogFile TEXT, SummaryFile TEXT" },
            { "mw_DemAlloc", "geometry BLOB, ConnectionTypeNo INTEGER, JunctionID TEXT, PipeID TEXT, Active INTEGER DEFAULT 1" },
            { "mw_Junction", "geometry BLOB, Active INTEGER DEFAULT 1" },
            { "mw_Pipe", "geometry BLOB, _FromNodeID TEXT, _ToNodeID TEXT, Diameter DOUBLE, Active INTEGER DEFAULT 1" },
            { "mw_DemAllocConn", "geometry BLOB, DemAllocID TEXT, TargetID TEXT" },
            { "m_Scenario", "ParentID TEXT" },
        };

        private readonly Dictionary<string, MUTable> _tables = new Dictionary<string, MUTable>(StringComparer.OrdinalIgnoreCase);
        private int _transactionDepth;

        static DataTableContainer()
        {
            SqliteFunction.RegisterFunction(typeof(STCoversFunction));
        }

        /// <summary>Opens the database file, creating it and any missing table.</summary>
        public DataTableContainer(string fileName)
        {
            FileName = fileName;
            Connection = new SqliteConnection("Data Source=" + fileName);
            Connection.Open();
            foreach (var table in Schema)
                Execute(string.Format("CREATE TABLE IF NOT EXISTS {0} (MUID TEXT PRIMARY KEY, {1})", table.Key, table.Value));
            if (this["m_Scenario"].GetMUIDs().Count == 0)
                Execute("INSERT INTO m_Scenario (MUID) VALUES ('Base')");
            DataSource = new SqliteDataSource(this);
        }

        public string FileName { get; private set; }
        public SqliteConnection Connection { get; private set; }
        public IDataSource DataSource { get; private set; }

        public IAmlUndoRedoManager UndoRedoManager
        {
            get { return this; }
        }

        public IMUTable this[string tableName]
        {
            get
            {
                MUTable table;
                if (!_tables.TryGetValue(tableName, out table))
                {
                    if (!Schema.ContainsKey(tableName))
                        throw new ArgumentException("No table " + tableName + " in the model");
                    _tables[tableName] = table = new MUTable(this, tableName);
                }
                return table;
            }
        }

        public IMUTable GetTable(string tableName)
        {
            return this[tableName];
        }

        public IMUTable GetCSTable(string tableName)
        {
            return this[tableName];
        }

        public void BeginTransaction()
        {
            if (_transactionDepth++ == 0)
                Execute("BEGIN");
        }

        public void EndTransaction()
        {
            if (_transactionDepth > 0 && --_transactionDepth == 0)
                Execute("COMMIT");
        }

        void IAmlUndoRedoManager.BeginTransaction(IDataTableContainer dataTables)
        {
            BeginTransaction();
        }

        public void Close()
        {
            Connection.Close();
        }

        internal SqliteCommand Command(string sql, params object[] values)
        {
            var command = new SqliteCommand(sql, Connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return command;
        }

        internal int Execute(string sql, params object[] values)
        {
            using (var command = Command(sql, values))
                return command.ExecuteNonQuery();
        }

        internal List<object[]> Query(string sql, params object[] values)
        {
            var rows = new List<object[]>();
            using (var command = Command(sql, values))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            }
            return rows;
        }
    }

    /// <summary>ST_Covers(a, b): geometry a (WKB) covers geometry b (WKB).</summary>
    [SqliteFunction(Name = "ST_Covers", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class STCoversFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            var a = args[0] as byte[];
            var b = args[1] as byte[];
            if (a == null || b == null)
                return null;
            return new WKBReader().Read(a).Covers(new WKBReader().Read(b)) ? 1 : 0;
        }
    }

    /// <summary>One table of the model database; it answers every table interface the module casts to.</summary>
    public class MUTable : IMSMCatchmentTable, IMSSelectionTable, IMConfigurationTable, IMSMHDProjectTable, IMSMRRProjectTable, IConnectLineTable
    {
        private static readonly string[] LinkTables = { "msm_Link", "msm_Weir", "msm_Orifice", "msm_CurbInlet", "mw_Pipe" };
        private readonly DataTableContainer _container;
        private readonly List<string> _columns;

        internal MUTable(DataTableContainer container, string tableName)
        {
            _container = container;
            TableName = DataTableContainer.Schema.Keys.First(k => string.Equals(k, tableName, StringComparison.OrdinalIgnoreCase));
            _columns = container.Query("PRAGMA table_info(" + TableName + ")").Select(r => (string)r[1]).ToList();
        }

        public string TableName { get; private set; }

        public IDataTableContainer DataTables
        {
            get { return _container; }
        }

        public bool HasColumn(string column)
        {
            return _columns.Any(c => string.Equals(c, column, StringComparison.OrdinalIgnoreCase));
        }

        public List<string> GetMUIDs()
        {
            return _container.Query("SELECT MUID FROM " + TableName + " ORDER BY rowid").Select(r => (string)r[0]).ToList();
        }

        public IMUData Get(string muid, bool forEdit, bool withGeometry)
        {
            List<object[]> rows = _container.Query("SELECT * FROM " + TableName + " WHERE MUID = @p0", muid);
            if (rows.Count == 0)
                return null;
            MUGeomData data;
            if (TableName == "msm_Node")
                data = new msm_Node();
            else if (LinkTables.Contains(TableName))
                data = new msm_Link();
            else
                data = new MUGeomData();
            for (int i = 0; i < _columns.Count; i++)
                data.Values[_columns[i]] = rows[0][i];
            data.MUID = muid;
            data.GeometryWKB = HasColumn("geometry") ? rows[0][_columns.IndexOf("geometry")] as byte[] : null;
            var node = data as msm_Node;
            if (node != null)
            {
                node.TypeNo = data.Values["TypeNo"];
                node.NetTypeNo = data.Values["NetTypeNo"] is DBNull ? (short?)null : Convert.ToInt16(data.Values["NetTypeNo"]);
                node.InvertLevel = data.Values["InvertLevel"];
            }
            var link = data as msm_Link;
            if (link != null)
            {
                link._FromNodeID = data.Values["_FromNodeID"] as string;
                link._ToNodeID = data.Values["_ToNodeID"] as string;
            }
            return data;
        }

        public bool IsMUIDExist(string muid)
        {
            return _container.Query("SELECT 1 FROM " + TableName + " WHERE MUID = @p0", muid).Count > 0;
        }

        public bool IsMuidExistInActive(string muid)
        {
            return _container.Query("SELECT 1 FROM " + TableName + " WHERE MUID = @p0" + (HasColumn("Active") ? " AND Active = 1" : ""), muid).Count > 0;
        }

        public string GetString(string muid, string column)
        {
            object value = GetValue(muid, column);
            return value == null || value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public double? GetDouble(string muid, string column, bool nullIfMissing)
        {
            object value = GetValue(muid, column);
            return value == null || value is DBNull ? (double?)null : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public int? GetInt(string muid, string column)
        {
            object value = GetValue(muid, column);
            return value == null || value is DBNull ? (int?)null : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public List<string> GetDistinctStrings(string column, bool ordered)
        {
            string sql = string.Format("SELECT DISTINCT {0} FROM {1} WHERE {0} IS NOT NULL{2}", Column(column), TableName, ordered ? " ORDER BY 1" : "");
            return _container.Query(sql).Select(r => Convert.ToString(r[0], CultureInfo.InvariantCulture)).ToList();
        }

        public List<string> GetDistinctStringsFilteredOrder(string column, string filterColumn, string filterValue, bool ordered)
        {
            string sql = string.Format("SELECT DISTINCT {0} FROM {1} WHERE {2} = @p0 AND {0} IS NOT NULL{3}", Column(column), TableName, Column(filterColumn), ordered ? " ORDER BY 1" : "");
            return _container.Query(sql, filterValue).Select(r => Convert.ToString(r[0], CultureInfo.InvariantCulture)).ToList();
        }

        public Dictionary<string, string> GetMuidStringFieldsWhereOrder(string column, string where, string orderBy)
        {
            string sql = string.Format("SELECT MUID, {0} FROM {1}{2}{3}", Column(column), TableName,
                                       string.IsNullOrEmpty(where) ? "" : " WHERE " + where,
                                       string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY " + orderBy);
            return _container.Query(sql).ToDictionary(r => (string)r[0], r => r[1] is DBNull ? null : Convert.ToString(r[1], CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The nearest row within the distance (inclusive) that meets the condition, is of the
        /// network type where the table has one and the type is given (above 0), and is one of the
        /// candidates where they are given. Null when there is none.
        /// </summary>
        public string GetNearestConditionalMUID(double x, double y, double maxDistance, int netTypeNo, List<string> candidates, string where, int count)
        {
            var conditions = new List<string> { "geometry IS NOT NULL" };
            if (!string.IsNullOrEmpty(where))
                conditions.Add("(" + where + ")");
            if (netTypeNo > 0 && HasColumn("NetTypeNo"))
                conditions.Add("NetTypeNo = " + netTypeNo.ToString(CultureInfo.InvariantCulture));
            var point = new NetTopologySuite.Geometries.Point(x, y);
            string nearest = null;
            double best = double.MaxValue;
            foreach (object[] row in _container.Query("SELECT MUID, geometry FROM " + TableName + " WHERE " + string.Join(" AND ", conditions)))
            {
                var muid = (string)row[0];
                if (candidates != null && !candidates.Contains(muid))
                    continue;
                double distance = new WKBReader().Read((byte[])row[1]).Distance(point);
                if (distance <= maxDistance && distance < best)
                {
                    best = distance;
                    nearest = muid;
                }
            }
            return nearest;
        }

        public string GetNearestMUID(double x, double y, double maxDistance, List<string> candidates)
        {
            return GetNearestConditionalMUID(x, y, maxDistance, 0, candidates, null, 1);
        }

        public void SetValueByCommand(string muid, string column, string value, object undoGroup = null, bool notify = true, bool validate = false, object tag = null)
        {
            _container.Execute(string.Format("UPDATE {0} SET {1} = @p0 WHERE MUID = @p1", TableName, Column(column)), (object)value, muid);
        }

        /// <summary>
        /// Inserts a row; an empty or taken MUID is replaced by a free one, which is passed back.
        /// A single point is stored as a point, more as a line; keys that are no column are left out.
        /// </summary>
        public bool InsertByCommand(ref string muid, List<Point2D> geometry, Dictionary<string, object> values, object undoGroup = null, bool notify = false, bool validate = false)
        {
            muid = FreeMUID(muid);
            var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "MUID", muid } };
            if (geometry != null)
                row["geometry"] = ToWkb(geometry);
            if (values != null)
            {
                foreach (var value in values.Where(v => HasColumn(v.Key) && !row.ContainsKey(v.Key)))
                    row[value.Key] = value.Value;
            }
            var keys = row.Keys.ToList();
            string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", TableName, string.Join(", ", keys.Select(Column)),
                                       string.Join(", ", keys.Select((k, i) => "@p" + i)));
            _container.Execute(sql, keys.Select(k => row[k]).ToArray());
            return true;
        }

        public IMUData CreateRowData(List<Point2D> geometry)
        {
            return new MUGeomData { GeometryWKB = geometry == null ? null : ToWkb(geometry) };
        }

        public IMUData CreateRowData(List<Point2D> points, string muid, string targetId)
        {
            var data = new MUGeomData { MUID = muid, GeometryWKB = ToWkb(points) };
            data.Values["DemAllocID"] = muid;
            data.Values["TargetID"] = targetId;
            return data;
        }

        /// <summary>Inserts the row data; its MUID is set to the free one it got.</summary>
        public void Insert(IMUData data)
        {
            string muid = data.MUID;
            var row = data as MUGeomData;
            InsertByCommand(ref muid, null, row == null ? null : row.Values);
            if (row != null && row.GeometryWKB != null)
                _container.Execute("UPDATE " + TableName + " SET geometry = @p0 WHERE MUID = @p1", row.GeometryWKB, muid);
            data.MUID = muid;
        }

        public void MultiDeleteByCommand(List<string> muids)
        {
            MultiDelete(muids, true);
        }

        /// <summary>Deletes the rows; null deletes every row.</summary>
        public void MultiDelete(List<string> muids, bool notify)
        {
            if (muids == null)
            {
                _container.Execute("DELETE FROM " + TableName);
                return;
            }
            foreach (string muid in muids)
                _container.Execute("DELETE FROM " + TableName + " WHERE MUID = @p0", muid);
        }

        public Point2D GetPosition(string muid)
        {
            IGeometry geometry = GetGeometryEx(muid);
            return geometry == null ? null : new Point2D(GeometryAdapter.Of(geometry).Coordinate.X, GeometryAdapter.Of(geometry).Coordinate.Y);
        }

        public IGeometry GetGeometryEx(string muid)
        {
            var wkb = GetValue(muid, "geometry") as byte[];
            return wkb == null ? null : new GeometryAdapter(new WKBReader().Read(wkb));
        }

        public void SetPosition(string muid, Point2D position)
        {
            _container.Execute("UPDATE " + TableName + " SET geometry = @p0 WHERE MUID = @p1", ToWkb(new List<Point2D> { position }), muid);
        }

        /// <summary>Saves the items as rows of the selection.</summary>
        public void SaveSelection(string selectionId, string tableName, List<string> muids)
        {
            foreach (string item in muids)
            {
                string muid = null;
                InsertByCommand(ref muid, null, new Dictionary<string, object> { { "SelectionID", selectionId }, { "TableName", tableName }, { "ItemMUID", item } });
            }
        }

        public string GetErrorLogFileName(string projectFolder)
        {
            return FileNameIn(projectFolder, "ErrorLogFile");
        }

        public string GetSummaryFileName(string projectFolder)
        {
            return FileNameIn(projectFolder, "SummaryFile");
        }

        private string FileNameIn(string projectFolder, string column)
        {
            string name = GetDistinctStrings(column, false).FirstOrDefault(n => n.Length > 0);
            return name == null ? null : Path.Combine(projectFolder, name);
        }

        private object GetValue(string muid, string column)
        {
            if (!HasColumn(column))
                return null;
            return _container.Query(string.Format("SELECT {0} FROM {1} WHERE MUID = @p0", Column(column), TableName), muid).Select(r => r[0]).FirstOrDefault();
        }

        private string FreeMUID(string muid)
        {
            if (!string.IsNullOrEmpty(muid) && !IsMUIDExist(muid))
                return muid;
            string prefix = string.IsNullOrEmpty(muid) ? TableName + "_" : muid + "_";
            int i = 1;
            while (IsMUIDExist(prefix + i))
                i++;
            return prefix + i;
        }

        private string Column(string column)
        {
            if (!HasColumn(column))
                throw new ArgumentException(string.Format("{0} has no column {1}", TableName, column));
            return "\"" + column + "\"";
        }

        internal static byte[] ToWkb(List<Point2D> points)
        {
            var coordinates = points.Select(p => new Coordinate(p.X, p.Y)).ToArray();
            NetTopologySuite.Geometries.Geometry geometry = coordinates.Length == 1 ? (NetTopologySuite.Geometries.Geometry)new NetTopologySuite.Geometries.Point(coordinates[0]) : new LineString(coordinates);
            return new WKBWriter().Write(geometry);
        }
    }
}

namespace LANNOLOR.Amelia.DataModule.Services.DataSource
{
    /// <summary>SQL and network queries on the model database.</summary>
    public class SqliteDataSource : IDataSource, IScenarioManager
    {
        private static readonly string[] LinkTables = { "msm_Link", "msm_Weir", "msm_Orifice", "msm_CurbInlet" };
        private readonly DataTableContainer _container;
        private SqliteDataReader _reader;

        private class NetworkConnections : INetworkConnections
        {
            public NetworkConnections()
            {
                UpstreamFeatures = new List<string>();
                DownstreamFeatures = new List<string>();
            }

            public List<string> UpstreamFeatures { get; private set; }
            public List<string> DownstreamFeatures { get; private set; }
        }

        public SqliteDataSource(DataTableContainer container)
        {
            _container = container;
        }

        public IScenarioManager ScenarioManager
        {
            get { return this; }
        }

        public List<string> GetScenarios()
        {
            return _container["m_Scenario"].GetMUIDs();
        }

        public void ExecuteSqlReader(string sql, Dictionary<string, object> parameters)
        {
            CloseSqlReader();
            using (var command = _container.Command(sql))
            {
                if (parameters != null)
                {
                    foreach (var parameter in parameters)
                        command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                }
                _reader = command.ExecuteReader();
            }
        }

        public bool Read()
        {
            return _reader.Read();
        }

        public int FieldCount
        {
            get { return _reader.FieldCount; }
        }

        public string GetName(int index)
        {
            return _reader.GetName(index);
        }

        public object GetValue(int index)
        {
            return _reader.GetValue(index);
        }

        public string GetString(int index)
        {
            return Convert.ToString(_reader.GetValue(index), CultureInfo.InvariantCulture);
        }

        public int RecordsAffected
        {
            get { return _reader.RecordsAffected; }
        }

        public void CloseSqlReader()
        {
            if (_reader != null)
                _reader.Close();
            _reader = null;
        }

        /// <summary>For each link (of the given ones, or all): its from node upstream, its to node downstream.</summary>
        public Dictionary<string, INetworkConnections> GetNetworkLinks(List<string> links)
        {
            var result = new Dictionary<string, INetworkConnections>();
            foreach (object[] row in LinkRows())
            {
                if (links != null && !links.Contains((string)row[0]))
                    continue;
                var connections = new NetworkConnections();
                if (row[1] is string)
                    connections.UpstreamFeatures.Add((string)row[1]);
                if (row[2] is string)
                    connections.DownstreamFeatures.Add((string)row[2]);
                result[(string)row[0]] = connections;
            }
            return result;
        }

        /// <summary>For each node: the links that end at it upstream, the links that start at it downstream.</summary>
        public Dictionary<string, INetworkConnections> GetNetworkLinksFromNodes()
        {
            var result = _container["msm_Node"].GetMUIDs().ToDictionary(m => m, m => (INetworkConnections)new NetworkConnections());
            foreach (object[] row in LinkRows())
            {
                INetworkConnections node;
                if (row[1] is string && result.TryGetValue((string)row[1], out node))
                    node.DownstreamFeatures.Add((string)row[0]);
                if (row[2] is string && result.TryGetValue((string)row[2], out node))
                    node.UpstreamFeatures.Add((string)row[0]);
            }
            return result;
        }

        public void SetValuesOfActive(string tableName, string muid, Dictionary<string, object> values)
        {
            var table = (MUTable)_container[tableName];
            foreach (var value in values.Where(v => table.HasColumn(v.Key)))
                _container.Execute(string.Format("UPDATE {0} SET \"{1}\" = @p0 WHERE MUID = @p1", table.TableName, value.Key), value.Value, muid);
        }

        /// <summary>Writes a copy of the whole database to a new file.</summary>
        public void CloneDatabase(string fileName)
        {
            _container.Execute("VACUUM INTO @p0", fileName);
        }

        private IEnumerable<object[]> LinkRows()
        {
            return LinkTables.SelectMany(t => _container.Query("SELECT MUID, _FromNodeID, _ToNodeID FROM " + t));
        }
    }
}
