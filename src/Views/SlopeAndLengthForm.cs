/*
 * Checks both files and parses the minimum slope, then calls CalculateSlopeLength of the
 * ICatchmentSlope service and shows the count it returns. The chosen direction goes as its index,
 * 0 for Downstream and 1 for Upstream. This form always passes 1 as the last argument.
 */
using System.Windows.Forms;
using LANNOLOR.Amelia.Tools.Interface.Services;
using LANNOLOR.Amelia.Tools.ToolCommon;

namespace LANNOLOR.Amelia.Tools.CatchmentUI
{
    /// <summary>
    /// Slope and length of the catchments from slope lines on a DEM.
    /// </summary>
    public class SlopeAndLengthForm : ToolView
    {
        private readonly TextBox _slopeLines;
        private readonly TextBox _dem;
        private readonly TextBox _minSlope;
        private readonly ComboBox _direction;
        private readonly CheckBox _overwrite;
        private readonly Label _result = new Label { AutoSize = true };

        public SlopeAndLengthForm()
            : base(Properties.Resources.ToolCatchmentSlopeCaption)
        {
            _slopeLines = AddText("slopeLines", "Slope-line shapefile");
            _dem = AddText("dem", "DEM file (.asc)");
            _minSlope = AddText("minSlope", "Minimum slope (per mille)", "0");
            _direction = AddChoice("direction", "Lines are digitized", "Downstream", "Upstream");
            _overwrite = AddCheck("overwrite", "Overwrite existing values");
            AddButton("calculate", "Calculate", Calculate);
            AddField("result", "", _result);
        }

        private void Calculate()
        {
            double minSlope;
            if (!FileExists(_slopeLines) || !FileExists(_dem) || !TryRead(_minSlope.Text, out minSlope))
                return;
            int count = WorkItem.Services.Get<ICatchmentSlope>().CalculateSlopeLength(WorkItem, _overwrite.Checked, minSlope, _direction.SelectedIndex, _slopeLines.Text, _dem.Text, 1);
            // The label shows only the returned number. When a check fails nothing new is shown,
            // so an earlier result stays on screen.
            _result.Text = string.Format("{0} catchments updated", count);
        }
    }
}
