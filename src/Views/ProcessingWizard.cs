/*
 * Sets catchment imperviousness through the ICatchmentProcessing service in two ways. SetConstant
 * sends one value with the chosen model's index. Calculate builds a map from file to value out of
 * the grid, adds the rest value under the key Catchment and sends the map.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using LANNOLOR.Amelia.Tools.Interface.Services;
using LANNOLOR.Amelia.Tools.ToolCommon;

namespace LANNOLOR.Amelia.Tools.CatchmentUI
{
    /// <summary>
    /// Imperviousness of the catchments: one value for all, or from land-use shapefiles.
    /// </summary>
    public class ProcessingWizard : ToolView
    {
        private readonly TextBox _constant;
        private readonly ComboBox _model;
        private readonly DataGridView _landUse;
        private readonly TextBox _rest;

        public ProcessingWizard()
            : base(Properties.Resources.ToolCatchmentProcessingCaption)
        {
            _constant = AddText("constant", "Imperviousness for all catchments", "0");
            _model = AddChoice("model", "Model", "A", "B");
            AddButton("setConstant", "Set for all catchments", SetConstant);
            _landUse = AddField("landUse", "Land-use shapefiles and their imperviousness", new DataGridView { Height = 120, AllowUserToAddRows = true });
            _landUse.Columns.Add("file", "Shapefile");
            _landUse.Columns.Add("value", "Imperviousness");
            _rest = AddText("rest", "Imperviousness of the rest of the catchment", "0");
            AddButton("calculate", "Calculate from land use", Calculate);
        }

        private void SetConstant()
        {
            double value;
            if (TryRead(_constant.Text, out value))
                WorkItem.Services.Get<ICatchmentProcessing>().UpdateImpTable(WorkItem, value, _model.SelectedIndex);
        }

        private void Calculate()
        {
            var layers = new Dictionary<string, double>();
            foreach (DataGridViewRow row in _landUse.Rows)
            {
                // Skips the grid's blank new row and any row whose file cell is empty.
                if (row.IsNewRow || row.Cells[0].Value == null)
                    continue;
                double value;
                // Convert.ToString turns a missing value into an empty string, which fails
                // TryRead, so one bad row stops the whole calculation.
                if (!TryRead(System.Convert.ToString(row.Cells[1].Value), out value))
                    return;
                // A file listed twice keeps the value from its last row.
                layers[row.Cells[0].Value.ToString()] = value;
            }
            double rest;
            if (!TryRead(_rest.Text, out rest))
                return;
            // Set after the rows, so a grid row whose file is named Catchment is replaced by the
            // rest value.
            layers["Catchment"] = rest;
            WorkItem.Services.Get<ICatchmentProcessing>().Imperviousnes(WorkItem, layers);
        }
    }
}
