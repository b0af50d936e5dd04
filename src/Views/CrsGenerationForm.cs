/*
 * Builds cross sections by setting the inputs of the ICrsGeneration service of the work item as
 * properties and then calling GenerateCrs. Generate checks both file boxes first and then parses
 * the numbers. One box serves as both the points per section and the maximum segment length, and
 * the chosen method's index tells the service which one to use.
 */
using System.Windows.Forms;
using LANNOLOR.Amelia.Tools.Interface.Services;
using LANNOLOR.Amelia.Tools.ToolCommon;

namespace LANNOLOR.Amelia.Tools.StormWater
{
    /// <summary>
    /// Cross sections from lines of a shapefile cut on a DEM.
    /// </summary>
    public class CrsGenerationForm : ToolView
    {
        private readonly TextBox _dem;
        private readonly TextBox _crsShapes;
        private readonly ComboBox _method;
        private readonly TextBox _segmentation;
        private readonly TextBox _wallHeight;
        private readonly TextBox _depthSlot;
        private readonly CheckBox _createSlot;
        private readonly CheckBox _updateLinks;
        private readonly CheckBox _overwrite;

        public CrsGenerationForm()
            : base(Properties.Resources.CSToolCrossSectionGenerationCaption)
        {
            _dem = AddText("dem", "DEM file (.asc)");
            _crsShapes = AddText("crsShapes", "Cross-section line shapefile (MUID attribute)");
            // Index 0 is points per section and index 1 is maximum segment length, the values that
            // CrsPoints takes below.
            _method = AddChoice("method", "Sections by", "Points per section", "Maximum segment length");
            _segmentation = AddText("segmentation", "Points per section / maximum segment length", "10");
            _wallHeight = AddText("wallHeight", "Wall height", "0");
            _depthSlot = AddText("depthSlot", "Slot depth", "0");
            _createSlot = AddCheck("createSlot", "Create slot");
            _updateLinks = AddCheck("updateLinks", "Update links");
            _overwrite = AddCheck("overwrite", "Overwrite");
            AddButton("generate", "Generate", Generate);
        }

        private void Generate()
        {
            double segmentation, wallHeight, depthSlot;
            // File checks come before the number parses and all of them short-circuit, so after
            // the first failure no property of the service is set.
            if (!FileExists(_dem) || !FileExists(_crsShapes) || !TryRead(_segmentation.Text, out segmentation)
                || !TryRead(_wallHeight.Text, out wallHeight) || !TryRead(_depthSlot.Text, out depthSlot))
                return;

            ICrsGeneration crsGeneration = WorkItem.Services.Get<ICrsGeneration>();
            crsGeneration.DemLayer = _dem.Text;
            crsGeneration.CrsShapes = _crsShapes.Text;
            // CrsPoints 1 selects the maximum segment length, any other value the points per section.
            crsGeneration.CrsPoints = _method.SelectedIndex;
            // Both properties get the same number. The cast drops the fraction, so 10.7 gives 10
            // points per section while the maximum segment length stays 10.7.
            crsGeneration.PointsPerCrs = (int)segmentation;
            crsGeneration.MaxSegmentLength = segmentation;
            crsGeneration.WallHeight = wallHeight;
            crsGeneration.DepthSlot = depthSlot;
            crsGeneration.CreateSlot = _createSlot.Checked;
            crsGeneration.UpdateLinks = _updateLinks.Checked;
            crsGeneration.GenerateCrs(WorkItem, _overwrite.Checked);
        }
    }
}
