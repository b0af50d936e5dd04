/*
 * Collects the settings for joining nodes with new links and hands them to the IAutoConnection
 * service of the work item. The constructor builds the inputs. Connect parses the numeric ones,
 * pushes every setting through the service's setters and only then calls processConnector, so
 * every value is set before the run starts.
 */
using System.Windows.Forms;
using LANNOLOR.Amelia.Tools.Interface.Services;
using LANNOLOR.Amelia.Tools.Services;
using LANNOLOR.Amelia.Tools.ToolCommon;

namespace LANNOLOR.Amelia.Tools.StormWater
{
    /// <summary>
    /// Connects nodes of one network type to nodes of another with new links.
    /// </summary>
    public class AutoConnectionForm : ToolView
    {
        private readonly TextBox _fromNodes;
        private readonly TextBox _toNodes;
        private readonly ComboBox _linkType;
        private readonly ComboBox _searchType;
        private readonly TextBox _radius;
        private readonly TextBox _prefix;
        private readonly TextBox _levelOffset;

        public AutoConnectionForm()
            : base(Properties.Resources.CSToolAutoConnectionCaption)
        {
            _fromNodes = AddText("fromNodes", "From nodes of network type (0: any)", "0");
            _toNodes = AddText("toNodes", "To nodes of network type (0: any)", "0");
            _linkType = AddChoice("linkType", "Link type", "msm_Link", "msm_Weir", "msm_Orifice", "msm_CurbInlet");
            // The chosen item's text goes unchanged to setSearcRadiousType, so the second choice
            // uses the AutoConnection.SearchAllWithinRadius constant instead of its own literal.
            _searchType = AddChoice("searchType", "Connect to", "Nearest", AutoConnection.SearchAllWithinRadius);
            _radius = AddText("radius", "Search radius", "10");
            _prefix = AddText("prefix", "MUID prefix", "Link_");
            _levelOffset = AddText("levelOffset", "Level offset", "0");
            AddButton("connect", "Connect", Connect);
        }

        private void Connect()
        {
            int fromNodes, toNodes;
            double radius, levelOffset;
            // The parses short-circuit: once one field fails, the later fields are not read and
            // nothing reaches the service.
            if (!TryRead(_fromNodes.Text, out fromNodes) || !TryRead(_toNodes.Text, out toNodes)
                || !TryRead(_radius.Text, out radius) || !TryRead(_levelOffset.Text, out levelOffset))
                return;

            IAutoConnection autoConnection = WorkItem.Services.Get<IAutoConnection>();
            autoConnection.setFromNodes(fromNodes);
            autoConnection.setToNodes(toNodes);
            autoConnection.setLinkType((string)_linkType.SelectedItem);
            autoConnection.setSearcRadiousType((string)_searchType.SelectedItem);
            autoConnection.setSearchRadius(radius);
            autoConnection.setLinkPrefix(_prefix.Text);
            autoConnection.setLevelOffset(levelOffset);
            autoConnection.processConnector(WorkItem, false);
        }
    }
}
