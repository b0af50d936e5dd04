/*
 * Reads saved selections from the m_Selection table of the IDataTableContainer service. The
 * distinct SelectionID values fill the list on load and on Refresh. Applying one looks up its
 * table name and item MUIDs and hands them to the map view.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.Tools.ToolCommon;

namespace LANNOLOR.Amelia.Tools.SelectionUI
{
    /// <summary>
    /// Lists the saved selections and applies one to the map.
    /// </summary>
    public class SelectionForm : ToolView
    {
        private readonly ListBox _selections;

        public SelectionForm()
            : base(Properties.Resources.ToolSelectionManagerCaption)
        {
            _selections = AddField("selections", "Saved selections", new ListBox { Height = 150 });
            AddButton("refresh", "Refresh", RefreshSelections);
            AddButton("apply", "Apply to the map", ApplySelection);
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            RefreshSelections();
        }

        private void RefreshSelections()
        {
            // Cleared first so that a refresh replaces the list instead of adding to it.
            _selections.Items.Clear();
            foreach (string selectionID in WorkItem.Services.Get<IDataTableContainer>()["m_Selection"].GetDistinctStrings("SelectionID", true))
                _selections.Items.Add(selectionID);
        }

        private void ApplySelection()
        {
            var selectionID = (string)_selections.SelectedItem;
            // Nothing happens when no list item is chosen.
            if (selectionID == null)
                return;
            IMUTable selectionTable = WorkItem.Services.Get<IDataTableContainer>()["m_Selection"];
            // Only the first table name found for the selection is used, and all of the
            // selection's MUIDs are set on that table.
            string tableName = selectionTable.GetDistinctStringsFilteredOrder("TableName", "SelectionID", selectionID, false)[0];
            List<string> muids = selectionTable.GetDistinctStringsFilteredOrder("ItemMUID", "SelectionID", selectionID, true);
            WorkItem.Services.Get<IMapViewAccessor>().SetSelectionMuids(tableName, muids);
        }
    }
}
