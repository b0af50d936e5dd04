/*
 * Exercises the cross-section generation, lateral snapping and slope-and-length tools on small
 * synthetic inputs. WriteDem writes a 10 × 10 ESRI ASCII grid whose levels come from a function of
 * column and row. WriteLines writes shapefile features keyed by MUID; the connection tests also
 * use it for land use polygons. Each test builds nodes, links or catchments in a fresh TestShell,
 * opens a tool by command and points its form at the written files. It then presses the tool's
 * button and checks table values, node positions and collected messages, reading results through
 * Rows with raw SQL.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.Tools.CatchmentUI;
using LANNOLOR.Amelia.Tools.StormWater;
using NetTopologySuite.Features;
using NetTopologySuite.IO;
using Xunit;

namespace LANNOLOR.Amelia.Tools.Tests
{
    public class GeometryToolsTests
    {
        /// <summary>A 10 x 10 grid of cells (1 m unless told) from (0, 0); each cell's level from its column and row (from the bottom).</summary>
        internal static string WriteDem(TestShell shell, Func<int, int, double> level, double cellSize = 1)
        {
            // The header comes first, then the rows north to south as the format lists them, so
            // row 9 is written first and the level function's row argument counts from the bottom.
            // InvariantCulture keeps a decimal point in a cellsize of 0.5 and in the levels.
            var text = new StringBuilder("ncols 10\nnrows 10\nxllcorner 0\nyllcorner 0\ncellsize " + cellSize.ToString(CultureInfo.InvariantCulture) + "\nNODATA_value -9999\n");
            for (int row = 9; row >= 0; row--)
                text.AppendLine(string.Join(" ", Enumerable.Range(0, 10).Select(c => level(c, row).ToString(CultureInfo.InvariantCulture))));
            string file = shell.File("dem.asc");
            File.WriteAllText(file, text.ToString());
            return file;
        }

        /// <summary>A shapefile of lines, each with a MUID attribute.</summary>
        internal static string WriteLines(TestShell shell, string name, params string[] muidAndWkt)
        {
            var features = new List<IFeature>();
            // Arguments come in MUID, WKT pairs, so an odd count throws at muidAndWkt[i + 1]. Any
            // WKT geometry is accepted, polygons included.
            for (int i = 0; i < muidAndWkt.Length; i += 2)
                features.Add(new Feature(new WKTReader().Read(muidAndWkt[i + 1]), new AttributesTable { { "MUID", muidAndWkt[i] } }));
            string file = shell.File(name + ".shp");
            NetTopologySuite.IO.Esri.Shapefile.WriteAllFeatures(features, file);
            return file;
        }

        /// <summary>
        /// The DEM is a valley with level |c − 5|, lowest (0) in column 5, x 5..6. Section L1
        /// crosses it west to east along y = 5 over 9 m, from x 0.5 to 9.5. A point at HX h
        /// therefore samples column floor(0.5 + h).
        /// </summary>
        private static CrsGenerationForm OpenCrsGeneration(TestShell shell, string segmentation, string method = "Points per section")
        {
            shell.Click(Commands.CSToolCrossSectionGeneration);
            var view = (CrsGenerationForm)shell.ModuleWorkItem.SmartParts.Get("CrossSectionGeneration");
            TestShell.Set(view, "dem", WriteDem(shell, (c, r) => Math.Abs(c - 5)));
            TestShell.Set(view, "crsShapes", WriteLines(shell, "sections", "L1", "LINESTRING(0.5 5, 9.5 5)"));
            TestShell.Find<System.Windows.Forms.ComboBox>(view, "method").SelectedItem = method;
            TestShell.Set(view, "segmentation", segmentation);
            return view;
        }

        /// <summary>
        /// Copies each row's field values into an array and closes the reader before returning, so
        /// callers only handle copied values.
        /// </summary>
        private static List<object[]> Rows(TestShell shell, string sql)
        {
            var rows = new List<object[]>();
            var dataSource = shell.Shell.DataTables.DataSource;
            dataSource.ExecuteSqlReader(sql, null);
            while (dataSource.Read())
                rows.Add(Enumerable.Range(0, dataSource.FieldCount).Select(dataSource.GetValue).ToArray());
            dataSource.CloseSqlReader();
            return rows;
        }

        [Fact]
        public void CrossSectionGenerationWritesSectionsAndPointsLinksToThem()
        {
            using (var shell = new TestShell())
            {
                shell.Row("msm_Link", "L1", "LINESTRING(5 0, 5 10)");
                var view = OpenCrsGeneration(shell, "5");
                TestShell.Set(view, "wallHeight", "1");
                TestShell.Find<System.Windows.Forms.CheckBox>(view, "updateLinks").Checked = true;
                TestShell.Press(view, "generate");

                Assert.Equal(new[] { "L1" }, shell.Shell.DataTables["ms_CRS"].GetMUIDs());
                var points = Rows(shell, "SELECT Sqn, HX, WZ FROM ms_CRSD WHERE CrsID = 'L1' ORDER BY Sqn");
                Assert.Equal(new[] { 1L, 2, 3, 4, 5, 6, 7 }, points.Select(p => (long)p[0]));
                // Five points split the 9 m into steps of 2.25. The first and last HX values
                // repeat for the walls.
                Assert.Equal(new[] { 0, 0, 2.25, 4.5, 6.75, 9, 9 }, points.Select(p => (double)p[1]));
                // Ground levels are 5, 3, 0, 2 and 4, from columns 0, 2, 5, 7 and 9. The walls sit
                // 1 m above the end points: 5 + 1 = 6 and 4 + 1 = 5.
                Assert.Equal(new double[] { 6, 5, 3, 0, 2, 4, 5 }, points.Select(p => (double)p[2]));
                // The link takes the section's ID and TypeNo 2.
                Assert.Equal("L1", shell.Value("msm_Link", "L1", "CrsID"));
                Assert.Equal(2L, shell.Value("msm_Link", "L1", "TypeNo"));

                // A second run over the same section offers warnings and leaves the 7 points as
                // they were, rather than adding another set.
                TestShell.Press(view, "generate");
                Assert.Equal(new[] { "There were warnings. Do you want to see them?" }, shell.Messages);
                Assert.Equal(7, Rows(shell, "SELECT MUID FROM ms_CRSD").Count);
            }
        }

        [Fact]
        public void CrossSectionSegmentsFollowTheMaximumLengthUpTo1500Points()
        {
            using (var shell = new TestShell())
            {
                var view = OpenCrsGeneration(shell, "2", "Maximum segment length");
                TestShell.Press(view, "generate");
                // 9 m in segments of at most 2 m: 5 segments, 6 points.
                Assert.Equal(6, Rows(shell, "SELECT MUID FROM ms_CRSD").Count);

                // Clears both tables so the next run starts with no section.
                shell.Shell.DataTables["ms_CRS"].MultiDelete(null, false);
                shell.Shell.DataTables["ms_CRSD"].MultiDelete(null, false);
                // 9 m / 0.006 m gives 1500 segments and 1501 points, one over the limit, so the
                // run stops with a message and writes no section.
                TestShell.Set(view, "segmentation", "0.006");
                TestShell.Press(view, "generate");
                Assert.Equal(new[] { "The specified Max Distance is too short that it makes the cross section points exceed 1500. Please try again." }, shell.Messages);
                Assert.Empty(shell.Shell.DataTables["ms_CRS"].GetMUIDs());
            }
        }

        [Fact]
        public void CrossSectionSlotIsCutAtTheLowestPoint()
        {
            using (var shell = new TestShell())
            {
                // Four points at steps of 3 m.
                var view = OpenCrsGeneration(shell, "4");
                TestShell.Set(view, "depthSlot", "1");
                TestShell.Find<System.Windows.Forms.CheckBox>(view, "createSlot").Checked = true;
                TestShell.Press(view, "generate");

                // Points at 0, 3, 6, 9 with levels 5, 2, 1, 4: the lowest is lowered by the slot
                // depth, with edges half the depth to each side at the ground's level there.
                var points = Rows(shell, "SELECT HX, WZ FROM ms_CRSD ORDER BY Sqn");
                Assert.Equal(new[] { 0, 3, 5.5, 6, 6.5, 9 }, points.Select(p => (double)p[0]));
                // The slot edge levels are interpolated between neighbouring points: at 5.5 the
                // level is 2 − 2.5/3 ≈ 1.167, and at 6.5 it is 1 + 0.5 = 1.5.
                Assert.Equal(new[] { 5, 2, 1.167, 0, 1.5, 4 }, points.Select(p => Math.Round((double)p[1], 3)));
            }
        }
    
        private static LateralSnappingForm OpenLateralSnapping(TestShell shell)
        {
            // A valley along x = 5.5: each cell's level is its distance in columns from column 5.
            string dem = WriteDem(shell, (c, r) => Math.Abs(c - 5));
            shell.Click(Commands.CSToolLateralSnapping);
            var view = (LateralSnappingForm)shell.ModuleWorkItem.SmartParts.Get("LateralSnapping");
            TestShell.Set(view, "dem", dem);
            // Searches 4 m on each side of the node across its link. With both checkboxes set, a
            // snap writes InvertLevel and GroundLevel.
            TestShell.Set(view, "snapDistance", "4");
            TestShell.Find<System.Windows.Forms.CheckBox>(view, "updateInvertLevel").Checked = true;
            TestShell.Find<System.Windows.Forms.CheckBox>(view, "updateGroundLevel").Checked = true;
            return view;
        }

        [Fact]
        public void LateralSnappingMovesNodesToTheLowestPointAcrossTheirLink()
        {
            using (var shell = new TestShell())
            {
                shell.Row("msm_Node", "N1", "POINT(3 5)");
                shell.Row("msm_Node", "N2", "POINT(3 9)");
                shell.Row("msm_Link", "L1", "LINESTRING(3 5, 3 7, 3 9)", "_FromNodeID", "N1", "_ToNodeID", "N2");
                shell.Row("msm_Node", "N3", "POINT(2.1 2.5)");
                shell.Row("msm_Link", "L2", "LINESTRING(2.1 2.5, 2.1 4.5)", "_FromNodeID", "N3", "_ToNodeID", "N2");
                var view = OpenLateralSnapping(shell);
                // Only the selected node N1 is snapped. Its link L1 runs north, so its section
                // runs east-west.
                shell.Shell.Map.SetSelectionMuids("msm_Node", new List<string> { "N1" });
                TestShell.Press(view, "snap");

                Assert.Empty(shell.Messages);
                var position = ((IMUGeomTable)shell.Shell.DataTables["msm_Node"]).GetPosition("N1");
                // N1 lands in column 5, x 5..6, where the level is 0.
                Assert.InRange(position.X, 5, 6);
                Assert.Equal(5, position.Y, 6);
                Assert.Equal(0.0, shell.Value("msm_Node", "N1", "InvertLevel"));
                // The section runs from x = -1 to 7; the highest level on the grid is 5 at x < 1.
                Assert.Equal(5.0, shell.Value("msm_Node", "N1", "GroundLevel"));

                // On 0.5 m cells every cell is sampled: the lowest is column 2, x 1.0 to 1.5.
                TestShell.Set(view, "dem", WriteDem(shell, (c, r) => Math.Abs(c - 2), 0.5));
                // 2 m on each side of N3 at x 2.1 covers x 0.1..4.1 across the north-south link
                // L2.
                TestShell.Set(view, "snapDistance", "2");
                shell.Shell.Map.SetSelectionMuids("msm_Node", new List<string> { "N3" });
                TestShell.Press(view, "snap");
                Assert.InRange(((IMUGeomTable)shell.Shell.DataTables["msm_Node"]).GetPosition("N3").X, 1, 1.5);
                Assert.Equal(0.0, shell.Value("msm_Node", "N3", "InvertLevel"));
            }
        }

        [Fact]
        public void LateralSnappingTakesTheDirectionAtTheLinkEnd()
        {
            using (var shell = new TestShell())
            {
                shell.Row("msm_Node", "N0", "POINT(1 1)");
                shell.Row("msm_Node", "N1", "POINT(3 5)");
                // The link's first segment runs north and its last runs east into N1. Only the
                // last segment gives the north-south section asserted below.
                shell.Row("msm_Link", "L1", "LINESTRING(1 1, 1 5, 3 5)", "_FromNodeID", "N0", "_ToNodeID", "N1");
                var view = OpenLateralSnapping(shell);
                shell.Shell.Map.SetSelectionMuids("msm_Node", new List<string> { "N1" });
                TestShell.Press(view, "snap");

                // The link reaches N1 from the west, so the section runs north-south and stays in
                // column 3, where every level is 2.
                var position = ((IMUGeomTable)shell.Shell.DataTables["msm_Node"]).GetPosition("N1");
                Assert.Equal(3, position.X, 6);
                Assert.Equal(2.0, shell.Value("msm_Node", "N1", "InvertLevel"));
            }
        }

        [Fact]
        public void LateralSnappingWarnsWithoutSelectionOrLinkAndSkipsNodesOffTheDem()
        {
            using (var shell = new TestShell())
            {
                shell.Row("msm_Node", "N1", "POINT(3 5)");
                shell.Row("msm_Node", "Far", "POINT(50 50)");
                shell.Row("msm_Node", "Far2", "POINT(50 60)");
                shell.Row("msm_Link", "L1", "LINESTRING(50 50, 50 60)", "_FromNodeID", "Far", "_ToNodeID", "Far2");
                var view = OpenLateralSnapping(shell);

                // The first press has nothing selected and the second selects N1, which has no
                // link; each press adds one message.
                TestShell.Press(view, "snap");
                shell.Shell.Map.SetSelectionMuids("msm_Node", new List<string> { "N1" });
                TestShell.Press(view, "snap");
                Assert.Equal(new[]
                {
                    "No selected mouse nodes were found. Select the corresponding nodes you want to snap and try again.",
                    "Selected nodes are not connected."
                }, shell.Messages);

                // Far is linked, but its section lies outside the 0..10 grid, so it stays at x 50
                // with InvertLevel unset.
                shell.Shell.Map.SetSelectionMuids("msm_Node", new List<string> { "Far" });
                TestShell.Press(view, "snap");
                Assert.Equal(50, ((IMUGeomTable)shell.Shell.DataTables["msm_Node"]).GetPosition("Far").X, 6);
                Assert.Equal(DBNull.Value, shell.Value("msm_Node", "Far", "InvertLevel"));
            }
        }

        private static SlopeAndLengthForm OpenSlopeAndLength(TestShell shell, string slopeLine)
        {
            // One 10 m catchment, a DEM that rises 1 m per column eastward, a single slope line
            // S1, and a minimum slope of 2.
            shell.Row("msm_Catchment", "C1", "POLYGON((0 0, 10 0, 10 10, 0 10, 0 0))");
            shell.Click(Commands.ToolCatchmentSlopeCommand);
            var view = (SlopeAndLengthForm)shell.ModuleWorkItem.SmartParts.Get("ToolCatchmentSlope");
            // The ground rises one metre a cell to the east.
            TestShell.Set(view, "dem", WriteDem(shell, (c, r) => c));
            TestShell.Set(view, "slopeLines", WriteLines(shell, "slopes", "S1", slopeLine));
            TestShell.Set(view, "minSlope", "2");
            return view;
        }

        [Fact]
        public void SlopeAndLengthWritesTheCatchmentsSlopeAndLength()
        {
            using (var shell = new TestShell())
            {
                // The line runs from column 8 (level 8) west to column 1 (level 1). That is a 7 m
                // drop over 7 m, which the slope range expects near 1000, and a length of 7.
                var view = OpenSlopeAndLength(shell, "LINESTRING(8.5 5, 1.5 5)");
                TestShell.Press(view, "calculate");

                Assert.Empty(shell.Messages);
                Assert.InRange((double)shell.Value("msm_Catchment", "C1", "ModelBSlope"), 900, 1100);
                Assert.Equal(7.0, (double)shell.Value("msm_Catchment", "C1", "ModelBLength"), 6);
                Assert.Equal("1 catchments updated", TestShell.Find<System.Windows.Forms.Label>(view, "result").Text);
            }
        }

        [Fact]
        public void SlopeAndLengthWarnsOfNegativeSlopesAndWritesTheMinimum()
        {
            using (var shell = new TestShell())
            {
                // The same line reversed climbs 7 m, so its slope is negative. A warning is
                // offered and the minimum slope of 2 is written instead.
                var view = OpenSlopeAndLength(shell, "LINESTRING(1.5 5, 8.5 5)");
                TestShell.Press(view, "calculate");

                Assert.Equal(new[] { "There were warnings. Do you want to see them?" }, shell.Messages);
                Assert.Equal(2.0, shell.Value("msm_Catchment", "C1", "ModelBSlope"));
            }
        }
    }
}
