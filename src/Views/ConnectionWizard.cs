/*
 * Sends load points, stations or water demands to the matching geocoding method of the IGeocoding
 * service. Connect parses the three numeric fields, turns an empty SQL filter into null and picks
 * the method by the index of the chosen item kind. The connection type is also passed only as its
 * index.
 */
using System.Windows.Forms;
using LANNOLOR.Amelia.Tools.Interface.Services;
using LANNOLOR.Amelia.Tools.ToolCommon;

namespace LANNOLOR.Amelia.Tools.CatchmentUI
{
    /// <summary>
    /// Connects load points, stations or water demands to the network.
    /// </summary>
    public class ConnectionWizard : ToolView
    {
        private readonly ComboBox _items;
        private readonly TextBox _networkType;
        private readonly TextBox _maxDistance;
        private readonly ComboBox _connectionType;
        private readonly TextBox _maxDiameter;
        private readonly TextBox _sqlFilter;
        private readonly TextBox _targetPipe;

        public ConnectionWizard()
            : base(Properties.Resources.ToolCatchmentConnectionCaption)
        {
            // These items are in the order of the cases in Connect: 0 for load points, 1 for
            // stations and anything else for water demands.
            _items = AddChoice("items", "Connect", "Load points", "Stations", "Water demands");
            _networkType = AddText("networkType", "Network type (0: all)", "0");
            _maxDistance = AddText("maxDistance", "Maximum distance (negative: no limit)", "-1");
            // Only the index of the chosen line is passed, and each line's leading number equals
            // that index, so lines must not be reordered or removed from the middle.
            _connectionType = AddChoice("connectionType", "Connection type",
                                        "0: nearest node / junction",
                                        "1: node in the catchment / end junction of the nearest pipe",
                                        "2: end node of the nearest pipe / end junction of the target pipe",
                                        "3: end node of the nearest pipe / nearest pipe",
                                        "4: nearest link meeting the SQL filter");
            _maxDiameter = AddText("maxDiameter", "Maximum pipe diameter (0: any)", "0");
            _sqlFilter = AddText("sqlFilter", "SQL filter ({0}: the item's MUID)");
            _targetPipe = AddText("targetPipe", "Target pipe (water demands)");
            AddButton("connect", "Connect", Connect);
        }

        private void Connect()
        {
            int networkType;
            double maxDistance, maxDiameter;
            if (!TryRead(_networkType.Text, out networkType) || !TryRead(_maxDistance.Text, out maxDistance) || !TryRead(_maxDiameter.Text, out maxDiameter))
                return;

            IGeocoding geocoding = WorkItem.Services.Get<IGeocoding>();
            // An empty filter box is sent as null, never as an empty string.
            string sqlFilter = _sqlFilter.Text.Length > 0 ? _sqlFilter.Text : null;
            switch (_items.SelectedIndex)
            {
                case 0:
                    geocoding.geocodeLoadPoints(WorkItem, networkType, maxDistance, _connectionType.SelectedIndex, maxDiameter, sqlFilter);
                    break;
                case 1:
                    geocoding.geocodeStations(WorkItem, networkType, maxDistance, _connectionType.SelectedIndex, maxDiameter, sqlFilter);
                    break;
                // Any index other than 0 or 1 ends up here, including -1 when no item is chosen.
                // Only this call gets the target pipe, which it takes before the filter.
                default:
                    geocoding.geocodeDemand(WorkItem, networkType, maxDistance, _connectionType.SelectedIndex, maxDiameter, _targetPipe.Text, sqlFilter);
                    break;
            }
        }
    }
}
