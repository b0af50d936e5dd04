/*
 * Highlights on the map either the load points or the catchments that are connected to the
 * network, or the ones that are not. Each method runs one SQL query for the connected, active
 * records and turns its rows into a MUID list. It reads the rows through the shared data source
 * reader, closes the reader, clears any existing highlight and then highlights that list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Amelia.DataModule;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.Infrastructure.Interface.Services;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.Tools.Interface.Services;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.SmartParts;
namespace LANNOLOR.Amelia.Tools.Services
{
    public class CatchmentUtils : ICatchmentUtils
    {
        public void SelectLoadsConnectInfo(WorkItem WorkItem, bool connected)
        {
            IDataTableContainer dataTables = WorkItem.Services.Get<IDataTableContainer>();
            IMapViewAccessor mapviewaccessor = WorkItem.Services.Get<IMapViewAccessor>();

            // With connected false, the list starts as every load point MUID and each connected
            // one is removed, leaving the unconnected ones. With connected true, it starts empty
            // and collects the connected ones. Remove drops only the first match.
            List<string> loadsMuids = null;
            if (!connected)
            {
                IMUTable loadTable = dataTables.GetCSTable("msm_LoadPoint");
                loadsMuids = loadTable.GetMUIDs();
            }
            else
            {
                loadsMuids = new List<string>();
            }

            // A load counts as connected only when it is active and has either connection type 1
            // with a non-empty node ID or type 2 with a non-empty link ID. Any other connection
            // type never matches.
            string sql = string.Format("Select muid from {0} where ((loadconnectiontypeno=1 and (nodeid is not null and nodeid <>'')) or (loadconnectiontypeno=2 and (linkid is not null and linkid <>'')) ) and active = 1", "msm_LoadPoint");

            dataTables.DataSource.ExecuteSqlReader(sql, null);
            while (dataTables.DataSource.Read())
            {
                if (connected)
                    loadsMuids.Add(dataTables.DataSource.GetString(0));
                else
                    loadsMuids.Remove(dataTables.DataSource.GetString(0));
            }
            dataTables.DataSource.CloseSqlReader();

            mapviewaccessor.RemoveHighlight();
            mapviewaccessor.Highlight("msm_LoadPoint", loadsMuids, true);
        }

        public void SelectCatchmentsConnectInfo(WorkItem WorkItem, bool connected)
        {
            IDataTableContainer dataTables = WorkItem.Services.Get<IDataTableContainer>();
            IMapViewAccessor mapviewaccessor = WorkItem.Services.Get<IMapViewAccessor>();

            List<string> catchmentsMuids = null;
            if (!connected)
            {
                IMUTable catchTable = dataTables.GetCSTable("msm_Catchment");
                catchmentsMuids = catchTable.GetMUIDs();
            }
            else
            {
                catchmentsMuids = new List<string>();
            }

            // Rows come from the connection table, not the catchment table. Type 1 needs a node ID
            // and any higher type a link ID. The returned catchID values are matched against
            // catchment MUIDs.
            string sql = string.Format("Select catchID from {0} where ((typeno=1 and (nodeid is not null and nodeid <>'')) or (typeno>1 and (linkid is not null and linkid <>'')) ) and active = 1", "msm_CatchCon");

            dataTables.DataSource.ExecuteSqlReader(sql, null);
            while (dataTables.DataSource.Read())
            {
                if (connected)
                    catchmentsMuids.Add(dataTables.DataSource.GetString(0));
                else
                    catchmentsMuids.Remove(dataTables.DataSource.GetString(0));
            }
            dataTables.DataSource.CloseSqlReader();

            mapviewaccessor.RemoveHighlight();
            mapviewaccessor.Highlight("msm_Catchment", catchmentsMuids, true);
        }
    }
}
