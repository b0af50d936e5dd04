/*
 * Connects model features to the nearest suitable network element: load points and stations to
 * nodes or links, and demand allocations to junctions or pipes. Each public method fetches the
 * data table container from the work item into _dataTables and gathers candidate MUIDs through
 * _getFeatureList, which returns the map selection when there is one. It then opens an undo
 * transaction and, for each feature, calls GetNearestConditionalMUID with a distance limit,
 * network type, candidate list and optional SQL filter. The result is written back through table
 * commands, and the transaction is ended in a finally block even when an exception escapes. The
 * private point helpers read _dataTables, so they only work after a public method has set it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.DataModule.Services.DataSource.DataTypes;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.Infrastructure.Interface.Services;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.SharedComponents;
using LANNOLOR.Amelia.Tools.Interface.Services;
using LANNOLOR.Amelia.Tools.Properties;
using GeoAPI.Geometries;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using System.Diagnostics;

namespace LANNOLOR.Amelia.Tools.Services
{
  /// <summary>
  /// connectionType codes differ per method: for load points and stations, 0 to 3 end on a node and
  /// 4 on a link; for demands, 0 to 2 end on a junction and 3 on a pipe.
  /// </summary>
  public class GeoCode : IGeocoding
  {

    /// <summary>
    /// Set at the start of each public method and read by the private helpers; every call
    /// overwrites what the previous call stored.
    /// </summary>
    private IDataTableContainer _dataTables;

    /// <summary>
    /// Returns the map selection for the table's name when a map view service exists and the
    /// selection is non-empty. Otherwise it returns null when nullforAll is set, else every MUID of
    /// the table. With nullforAll true and nothing selected, callers pass null as the candidate
    /// argument instead of a full MUID list.
    /// </summary>
    private List<String> _getFeatureList(WorkItem workItem, IMUTable sourceIMSMTable, bool nullforAll = false)
    {
      List<string> selected;
      IMapViewAccessor viewService = workItem.Services.Get<IMapViewAccessor>();
      if (viewService != null)
      {
        selected = viewService.GetSelectedMuids(sourceIMSMTable.TableName);
        if (selected.Count > 0) { return selected; }
      }

      if (nullforAll) { return null; }
      return sourceIMSMTable.GetMUIDs();
    }

    private static string _SqlQuote(string value)
    {
      // Doubles each single quote so the value can sit inside a SQL string literal, e.g. a'b
      // becomes a''b; null passes through as null.
      return value == null ? null : value.Replace("'", "''");
    }

    public void geocodeLoadPoints(WorkItem workItem, int netWorkType, double maxDistNode, int connectionType, double maxDiaPipe, string itemBaseSQL)
    {
      // Refreshes _dataTables, which the connection point helpers read later.
      _dataTables = workItem.Services.Get<IDataTableContainer>(true);
      IAmlUndoRedoManager undoMgr = _dataTables.UndoRedoManager;

      IMUTable table = _dataTables["msm_LoadPoint"];
      String lnkID = null;


      IMUTable nwTable;
      // The same split decides the fields written below: types up to 3 store a NodeId, type 4 a
      // LinkId.
      if (connectionType <= 3) { nwTable = _dataTables["msm_Node"]; } else { nwTable = _dataTables["msm_Link"]; }

      // Every load point is processed, not just selected ones; only the network candidates follow
      // the map selection.
      List<String> muids = table.GetMUIDs();

      List<String> cons = _getFeatureList(workItem, nwTable, true);
      List<String> pipeCons = _getFeatureList(workItem, _dataTables["msm_Link"], true);
      IMSMCatchmentTable catTable = (IMSMCatchmentTable)_dataTables["msm_Catchment"];
      List<String> cats = _getFeatureList(workItem, catTable, false);

      // A negative limit is replaced by 1e30 so the distance check no longer restricts the search.
      if (maxDistNode < 0) maxDistNode = 1e30;

      workItem.EventTopics["StatusUpdate"].Fire(muids.Count() * 10, new StatusInfoEventArgs(Tools.Properties.Resources.ConnectionWizard_Progress_Started, false, TraceEventType.Information, -1, 100), null, PublicationScope.Global);

      //Start undo
      undoMgr.BeginTransaction(_dataTables);
      try
      {
        foreach (string muid in muids)
        {
          workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs("", false, TraceEventType.Information, -1, 100), null, PublicationScope.Global);

          Point2D position = ((IMUGeomTable)table).GetPosition(muid);
          // Load points without a position are skipped and keep their current connection fields.
          if (position != null)
          {
            if (connectionType == 0)
            {
              lnkID = nwTable.GetNearestConditionalMUID(position.X, position.Y, maxDistNode, netWorkType, cons, null, 1);
            }
            else if (connectionType == 1)
            {
              //Get catchment id within match, then conditions to that subset
              string catMUID = catTable.GetNearestMUID(position.X, position.Y, 0, null);
              if (catMUID == null || catMUID == "")
              { lnkID = null; }
              else
              {
                // The catchment MUID is quoted before going into the literal, and the clause names
                // msm_Node.geometry, which matches nwTable because type 1 is at most 3. The
                // candidate list is null here, so the node selection on the map is not applied.
                string sql = "ST_Covers((select geometry from msm_Catchment where muid ='" + _SqlQuote(catMUID) + "'),msm_Node.geometry)";
                lnkID = nwTable.GetNearestConditionalMUID(position.X, position.Y, maxDistNode, netWorkType, null, sql, 1);
              }
              

            }

            else if (connectionType == 2 || connectionType == 3)
            {
              //cut
              String sql = null;
              IMUTable pipeTable = _dataTables["msm_Link"];
              // InvariantCulture keeps a decimal point in the clause, e.g. 0.3 stays 0.3 rather
              // than 0,3 under a comma locale.
              if (maxDiaPipe > 0) { sql = "Diameter<=" + maxDiaPipe.ToString(CultureInfo.InvariantCulture); }
              // Types 2 and 3 first find the nearest pipe within the diameter limit, among the
              // selected pipes if any, then connect to whichever of its two end nodes is nearer.
              String pipeMuid = pipeTable.GetNearestConditionalMUID(position.X, position.Y, maxDistNode, netWorkType, pipeCons, sql, 1);
              if (pipeMuid == null) { lnkID = null; }
              else
              {
                // The two end node IDs become the only candidates of the node search, so the same
                // distance limit applies to the chosen node.
                msm_Link pipe = pipeTable.Get(pipeMuid, false, true) as msm_Link;
                List<string> item = new List<string>();
                item.Add(pipe._FromNodeID);
                item.Add(pipe._ToNodeID);
                lnkID = nwTable.GetNearestConditionalMUID(position.X, position.Y, maxDistNode, netWorkType, item, null, 1);
              }

            }

            else if (connectionType == 4)
            {
              //subcath
              String sql = itemBaseSQL;
              String sql2 = null;
              if (maxDiaPipe > 0)
              {
                sql2 = "Diameter<=" + maxDiaPipe.ToString(CultureInfo.InvariantCulture);
                // When itemBaseSQL is null, sql += sql2 yields just the diameter clause, because
                // concatenating null with a string gives the string; e.g. maxDiaPipe 0.5 gives
                // Diameter<=0.5.
                if (sql != null) { sql += " AND "; }
                sql += sql2;
              }
              // String.Format puts the quoted load point MUID in place of {0}; any other unescaped
              // brace in itemBaseSQL makes Format throw.
              if (sql != null)
                sql = String.Format(sql, _SqlQuote(muid));



              lnkID = nwTable.GetNearestConditionalMUID(position.X, position.Y, maxDistNode, netWorkType, cons, sql, 1);
            }


            // For a type outside 0 to 4 no branch assigns lnkID, so it stays null and every
            // positioned load point is treated as unconnected. In that case, connection rows whose
            // LoadPointId equals this MUID are deleted and both ID fields are cleared.
            if (lnkID == null)
            {
              List<string> connExist = _dataTables["msm_LoadPointConnection"].GetDistinctStringsFilteredOrder("MUID", "LoadPointId", muid, true);
              _dataTables["msm_LoadPointConnection"].MultiDeleteByCommand(connExist);
              table.SetValueByCommand(muid, "LoadConnectionTypeNo", "1");   //Not connected
              table.SetValueByCommand(muid, "NodeId", "");
              table.SetValueByCommand(muid, "LinkId", "");
            }
            else if (connectionType <= 3)
            {
              // Clearing LinkId leaves only the node as target.
              table.SetValueByCommand(muid, "LoadConnectionTypeNo", "1");  //Node
              table.SetValueByCommand(muid, "NodeId", lnkID);
              table.SetValueByCommand(muid, "LinkId", "");
            }
            else if (connectionType == 4)
            {
              table.SetValueByCommand(muid, "LoadConnectionTypeNo", "2");   //Link
              table.SetValueByCommand(muid, "LinkId", lnkID);
              table.SetValueByCommand(muid, "NodeId", "");
            }
          }
        }



      }
      catch (Exception err)
      {
        throw err;
      }
      finally
      {
        //End undo
        undoMgr.EndTransaction();
        // Being in finally, the finished message is sent after a failure as well.
        workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs(Tools.Properties.Resources.ConnectionWizard_Progress_Finished, false, TraceEventType.Information, -1, 100), null, PublicationScope.Global);
      }



    }


    public void geocodeStations(WorkItem workItem, int netWorkType, double maxDistNode, int connectionType, double maxDiaPipe, string itemBaseSQL)
    {
      _dataTables = workItem.Services.Get<IDataTableContainer>(true);
      IAmlUndoRedoManager undoMgr = _dataTables.UndoRedoManager;

      IMUTable table = _dataTables["m_Station"];

      // Unlike load points, stations follow the map selection: when any are selected, only those
      // are processed.
      List<String> muids = _getFeatureList(workItem, table, false);

      IMUTable nwTable;
      string lnkID = null;
      if (connectionType <= 3) { nwTable = _dataTables["msm_Node"]; } else { nwTable = _dataTables["msm_Link"]; }
      List<String> cons = _getFeatureList(workItem, nwTable, true);
      List<String> pipeCons = _getFeatureList(workItem, _dataTables["msm_Link"], true);

      if (maxDistNode < 0) maxDistNode = 1e30;

      workItem.EventTopics["StatusUpdate"].Fire(muids.Count() * 10, new StatusInfoEventArgs(Tools.Properties.Resources.ConnectionWizard_Progress_Started, false, TraceEventType.Information, -1, 100), null, PublicationScope.Global);

      //Start undo
      undoMgr.BeginTransaction(_dataTables);
      try
      {
        foreach (string muid in muids)
        {
          workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs("", false, TraceEventType.Information, -1, 100), null, PublicationScope.Global);

          Point2D position = ((IMUGeomTable)table).GetPosition(muid);
          if (position != null)
          {
            // There is no type 1 branch here, so type 1 leaves lnkID null and every positioned
            // station is disconnected.
            if (connectionType == 0)
            {
              lnkID = nwTable.GetNearestConditionalMUID(position.X, position.Y, maxDistNode, netWorkType, cons, null, 1);
            }
            else if (connectionType == 2 || connectionType == 3)
            {
              //cut
              String sql = null;
              IMUTable pipeTable = _dataTables["msm_Link"];
              if (maxDiaPipe > 0) { sql = "Diameter<=" + maxDiaPipe.ToString(CultureInfo.InvariantCulture); }
              String pipeMuid = pipeTable.GetNearestConditionalMUID(position.X, position.Y, maxDistNode, netWorkType, pipeCons, sql, 1);
              if (pipeMuid == null) { lnkID = null; }
              else
              {
                msm_Link pipe = pipeTable.Get(pipeMuid, false, true) as msm_Link;
                List<string> item = new List<string>();
                item.Add(pipe._FromNodeID);
                item.Add(pipe._ToNodeID);
                lnkID = nwTable.GetNearestConditionalMUID(position.X, position.Y, maxDistNode, netWorkType, item, null, 1);
              }

            }
            else if (connectionType == 4)
            {
              //subcath
              String sql = itemBaseSQL;
              String sql2 = null;
              if (maxDiaPipe > 0)
              {
                sql2 = "Diameter<=" + maxDiaPipe.ToString(CultureInfo.InvariantCulture);
                if (sql != null) { sql += " AND "; }
                sql += sql2;
              }
              if (sql != null)
                sql = String.Format(sql, _SqlQuote(muid));

              lnkID = nwTable.GetNearestConditionalMUID(position.X, position.Y, maxDistNode, netWorkType, cons,sql, 1);
            }

            if (lnkID == null)
            {
              // Connection rows whose StationId equals this MUID are deleted and LocationID is
              // cleared; LocationType keeps its old value.
              List<string> connExist = _dataTables["m_StationCon"].GetDistinctStringsFilteredOrder("MUID", "StationId", muid, true);
              _dataTables["m_StationCon"].MultiDeleteByCommand(connExist);
              table.SetValueByCommand(muid, "LocationID", "");   //Not connected
            }
            else
            {
              if (connectionType <= 3)
              {
                table.SetValueByCommand(muid, "LocationType", "1");  //Node
              }else if (connectionType == 4)
              {
                table.SetValueByCommand(muid, "LocationType", "2");  //Link
              }
              
              // Only types 0, 2, 3 and 4 can assign lnkID, so reaching here means LocationType was
              // just set to 1 or 2.
              table.SetValueByCommand(muid, "LocationID", lnkID);
            }
          }
        }



      }
      catch (Exception err)
      {
        throw err;
      }
      finally
      {
        //End undo
        undoMgr.EndTransaction();
        workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs(Tools.Properties.Resources.ConnectionWizard_Progress_Finished, false, TraceEventType.Information, -1, 100), null, PublicationScope.Global);
      }



    }




    public void geocodeDemand(WorkItem workItem, int networkType, double maxDistNode, int connectionType, double maxDiaPipe, string targetPipeMuid, string itemSQL)
    {
      _dataTables = workItem.Services.Get<IDataTableContainer>(true);
      IMUTable demTable = _dataTables["mw_DemAlloc"];

      // Type 0 searches junctions and types 1 to 3 pipes; any other value keeps the junction table
      // from this declaration.
      IMUTable nwTable = _dataTables["mw_Junction"];
      switch (connectionType)
      {
        case 0: nwTable = _dataTables["mw_Junction"]; break;
        case 1: case 2: case 3: nwTable = _dataTables["mw_Pipe"]; break; 
      }

      if (maxDistNode < 0) { maxDistNode = 1e30; }

      List<string> nodes = new List<string>();
      String item = null;

      // targetFldID is overwritten only inside the switch, so for a type outside 0 to 3 it keeps
      // the given pipe MUID for every demand.
      string targetFldID = targetPipeMuid;

      
      // When networkType is 1 and no demand is selected, the list is null and the method returns
      // before any transaction starts; otherwise all demands are used.
      List<string> dems = _getFeatureList(workItem, demTable, networkType==1);
      if (dems == null) return;

      // Here cons is never null: without a selection it holds every MUID of nwTable.
      List<string> cons = _getFeatureList(workItem, nwTable);

      IAmlUndoRedoManager undoMgr = _dataTables.UndoRedoManager;
      // Unlike the other two methods, this one fires no status updates.
      undoMgr.BeginTransaction(_dataTables);
      try
      {
        foreach (string muid in dems)
        {

          IMUGeomData data = (IMUGeomData) demTable.Get(muid, false, true);
          // The demand's point comes from its WKB geometry and starts the connection line built
          // below.
          Point2D targetNdPoint = GeoAPIHelper.GetPointFromWKB(data.GeometryWKB);
          Dictionary<string,object> values = new Dictionary<string,object>();

          switch(connectionType)
          {
            case 0:
              targetFldID = nwTable.GetNearestConditionalMUID(targetNdPoint.X, targetNdPoint.Y, maxDistNode, networkType, cons,null, 1);
              values.Add("ConnectionTypeNo",1);
              values.Add("JunctionID",targetFldID);
              break;
            case 1: //Pipe
              item = null;
              IMUTable pipeTable = _dataTables["mw_Pipe"];
              if (maxDiaPipe > 0) { item = "Diameter<=" + maxDiaPipe.ToString(CultureInfo.InvariantCulture); }
              // cons lists pipe MUIDs here because nwTable is mw_Pipe for type 1.
              String pipeMuid = pipeTable.GetNearestConditionalMUID(targetNdPoint.X, targetNdPoint.Y, maxDistNode, networkType, cons, item, 1);
              if (pipeMuid == null) { targetFldID = null; }
              else
              {
                nodes = new List<string>();
                nodes.Add(pipeTable.GetString(pipeMuid, "_FromNodeID"));
                nodes.Add(pipeTable.GetString(pipeMuid, "_ToNodeID"));
                // The end nodes, read by field name, become the only candidates of the junction
                // search, so the nearer end within maxDistNode wins.
                targetFldID = _dataTables["mw_Junction"].GetNearestConditionalMUID(targetNdPoint.X, targetNdPoint.Y, maxDistNode, networkType, nodes, null, 1);

              }
              values.Add("ConnectionTypeNo", 1);
              values.Add("JunctionID", targetFldID);
              break;
            case 2:
              //Updating existing geometry only
              nodes = new List<string>();
              // Type 2 reads the end nodes of the target pipe.
              nodes.Add(nwTable.GetString(targetPipeMuid,"_FromNodeID"));
              nodes.Add(nwTable.GetString(targetPipeMuid, "_ToNodeID"));
    
              // Every demand connects to an end of the same target pipe, picked by nearness to
              // that demand.
              targetFldID = _dataTables["mw_Junction"].GetNearestConditionalMUID(targetNdPoint.X, targetNdPoint.Y, maxDistNode, networkType, nodes,null, 1);
              values.Add("ConnectionTypeNo", 1);
              values.Add("JunctionID", targetFldID);
              break;

            case 3:
              item = null;
              string sql = itemSQL;
              if (maxDiaPipe > 0) 
              {
                item = "Diameter<=" + maxDiaPipe.ToString(CultureInfo.InvariantCulture);
                if (sql!=null) { sql += " AND "; }
                sql += item;
              }
              if (sql != null)
                sql = String.Format(sql, _SqlQuote(muid));

              targetFldID = nwTable.GetNearestConditionalMUID(targetNdPoint.X, targetNdPoint.Y, maxDistNode, networkType, cons, sql, 1);
              // Type 3 records a pipe connection (2) with PipeID; the other types record a
              // junction connection (1).
              values.Add("ConnectionTypeNo", 2);
              values.Add("PipeID", targetFldID);
              break;
    


          }

          // A null result leaves the demand's fields and connection rows unchanged, unlike the
          // other two methods, which clear them.
          if (targetFldID!=null)
          {


          // dc is read again for every demand and holds the selected connection MUIDs, or all of
          // them with nothing selected. The demand is handled only when no entry equals its own
          // MUID.
          List<string> dc = _getFeatureList(workItem, _dataTables["mw_DemAllocConn"]);
          string existingCon = dc == null ? null : dc.FirstOrDefault(x => x == muid);
          if (existingCon == null)
          {


          List<Point2D> points = new List<Point2D>();
          points.Add(targetNdPoint);
          // The line runs from the demand point to the junction point, or for type 3 to the pipe's
          // end-vertex midpoint.
          points.Add(_GetConnectionPoint(connectionType, targetFldID));
          IMUData data2 = (_dataTables["mw_DemAllocConn"] as IConnectLineTable).CreateRowData(points, muid, targetFldID);
          _dataTables["mw_DemAllocConn"].Insert(data2);

            // The connection fields are written only together with a new connection row, inside
            // the same check.
            demTable.DataTables.DataSource.SetValuesOfActive("mw_DemAlloc", muid, values);

          }

          }
        }



      }
      catch (Exception err)
      {
        throw err;
      }
      finally
      {
        //End undo
        undoMgr.EndTransaction();
      }

    }



    /// <summary>
    /// For types 0 to 2 the target is a junction point; for type 3 the midpoint of the pipe's first
    /// and last vertex, e.g. (0,0) and (10,4) give (5,2). Other types return null.
    /// </summary>
    Point2D _GetConnectionPoint(int connectionType, String targetFldID)
    {
      if (connectionType <= 2)
      {
        // Reads through _dataTables, so it relies on geocodeDemand having set that field.
        IMUGeomData data = (IMUGeomData)_dataTables.GetTable("mw_Junction").Get(targetFldID, false, true);
        return GeoAPIHelper.GetPointFromWKB(data.GeometryWKB);
      }
      else if (connectionType == 3)
      {
        IMUGeomData data = (IMUGeomData)_dataTables.GetTable("mw_Pipe").Get(targetFldID, false, true);
        List<Point2D> pst = GeoAPIHelper.GetLinePointsFromWKB(data.GeometryWKB);
        Point2D p1 = pst.First();
        Point2D p2 = pst.Last();
        return new Point2D((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
      }
      return null;
    }





    Point2D _GetConnectionPointFromTable(int connectionType, String targetFldID,string tableName)
    {
      // Types below 4 read a point geometry from the named table. From type 4 up it takes the
      // midpoint of the line's first and last vertex, e.g. (2,2) and (6,8) give (4,5).
      if (connectionType < 4)
      {
        IMUGeomData data = (IMUGeomData)_dataTables.GetTable(tableName).Get(targetFldID, false, true);
        return GeoAPIHelper.GetPointFromWKB(data.GeometryWKB);
      }
      else
      {
        IMUGeomData data = (IMUGeomData)_dataTables.GetTable(tableName).Get(targetFldID, false, true);
        List<Point2D> pst = GeoAPIHelper.GetLinePointsFromWKB(data.GeometryWKB);
        Point2D p1 = pst.First();
        Point2D p2 = pst.Last();
        return new Point2D((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
      }
    }






    // Distance Squared between two points
    static double _DistanceSquared(Point2D p1, Point2D p2)
    {
      // Squared distances order the same way as distances, so the square root can be skipped for
      // comparisons; e.g. (0,0) to (3,4) gives 25.
      return (p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y);
    }


    /// <summary>
    /// Returns null for a null list. Otherwise the empty MUID is replaced only when a candidate's
    /// pst holds a point nearer to muid0's position than the best so far, starting from 1e30. With
    /// no such candidate the empty string is returned.
    /// </summary>
    String _GetClosest(String muid0, List<String> muids, IMUTable sourceTable, IMUTable targetTable)
    {
      double dist;
      double dist0 = 1e30;
      String muidFound = "";

      if (muids == null) { return null; }
      Point2D p0 = ((IMUGeomTable)sourceTable).GetPosition(muid0);
      foreach (String item in muids)
      {
        List<Point2D> pst = null;

        if (pst != null)
        {
          dist = _DistanceSquared(p0, pst[0]);
          if (dist < dist0)
          {
            dist0 = dist;
            muidFound = item;
          }
        }
      }

      return muidFound;
    }





  }
}
