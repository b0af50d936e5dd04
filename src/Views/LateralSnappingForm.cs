/*
 * Checks the DEM file and parses the snap distance, then passes both, with the two update flags,
 * to DoLateralSnap of the ILateralSnap service. If a check fails, nothing is called.
 */
using System.Windows.Forms;
using LANNOLOR.Amelia.Tools.Interface.Services;
using LANNOLOR.Amelia.Tools.ToolCommon;

namespace LANNOLOR.Amelia.Tools.StormWater
{
    /// <summary>
    /// Snaps the selected nodes to the lowest DEM point across their link.
    /// </summary>
    public class LateralSnappingForm : ToolView
    {
        private readonly TextBox _dem;
        private readonly TextBox _snapDistance;
        private readonly CheckBox _updateInvertLevel;
        private readonly CheckBox _updateGroundLevel;

        public LateralSnappingForm()
            : base(Properties.Resources.CSToolLateralSnappingCaption)
        {
            _dem = AddText("dem", "DEM file (.asc)");
            _snapDistance = AddText("snapDistance", "Snap distance", "10");
            _updateInvertLevel = AddCheck("updateInvertLevel", "Update invert level");
            _updateGroundLevel = AddCheck("updateGroundLevel", "Update ground level");
            AddButton("snap", "Snap selected nodes", Snap);
        }

        private void Snap()
        {
            double snapDistance;
            if (!FileExists(_dem) || !TryRead(_snapDistance.Text, out snapDistance))
                return;
            // This form always passes false as the second argument, and the boxes' Checked values
            // go as they are, so the snap still runs when both boxes are unchecked.
            WorkItem.Services.Get<ILateralSnap>().DoLateralSnap(WorkItem, false, _dem.Text, snapDistance, _updateInvertLevel.Checked, _updateGroundLevel.Checked);
        }
    }
}
