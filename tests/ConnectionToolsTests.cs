/*
 * Drives the catchment processing, auto-connection and connection wizard tools end to end through
 * a TestShell. Each test writes rows and geometries into the shell's tables and opens a tool with
 * its command. It then fills the form's controls by name, presses a button, and reads back table
 * values and the messages the shell collected. The Open helpers must run before a form is used,
 * because the command click creates the view that SmartParts hands back. Each test owns a fresh
 * shell, disposed at the end of its using block, so nothing is shared between tests; within one
 * test, later tool runs see the rows earlier runs wrote.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Amelia.Tools.CatchmentUI;
using LANNOLOR.Amelia.Tools.Interface.Services;
using LANNOLOR.Amelia.Tools.StormWater;
using Xunit;

namespace LANNOLOR.Amelia.Tools.Tests
{
    public class ConnectionToolsTests
    {
        /// <summary>
        /// Creates two 10 m squares, C1 at x 0..10 and C2 at x 20..30, so the land use layers below
        /// overlap only C1 and C2 is left entirely to the rest value.
        /// </summary>
        private static ProcessingWizard OpenProcessing(TestShell shell)
        {
            shell.Row("msm_Catchment", "C1", "POLYGON((0 0, 10 0, 10 10, 0 10, 0 0))");
            shell.Row("msm_Catchment", "C2", "POLYGON((20 0, 30 0, 30 10, 20 10, 20 0))");
            shell.Click(Commands.ToolCatchmentProcessingCommand);
            return (ProcessingWizard)shell.ModuleWorkItem.SmartParts.Get("CatchmentProcessingView");
        }

        /// <summary>Land use 1 on x 0..4 (twice, overlapping), land use 2 on x 2..6.</summary>
        private static Dictionary<string, double> LandUse(TestShell shell)
        {
            // Maps each shapefile path to its imperviousness, 80 and 10. Polygons A and B overlap
            // on x 2..4, so land use 1 covers 40 m² of C1, not the 60 m² their two areas add up
            // to.
            return new Dictionary<string, double>
            {
                { GeometryToolsTests.WriteLines(shell, "landuse1", "A", "POLYGON((0 0, 4 0, 4 10, 0 10, 0 0))", "B", "POLYGON((2 0, 4 0, 4 10, 2 10, 2 0))"), 80 },
                { GeometryToolsTests.WriteLines(shell, "landuse2", "C", "POLYGON((2 0, 6 0, 6 10, 2 10, 2 0))"), 10 },
            };
        }

        [Fact]
        public void ProcessingWeighsLandUseByAreaWithTheRestOfTheCatchment()
        {
            using (var shell = new TestShell())
            {
                var view = OpenProcessing(shell);
                var grid = TestShell.Find<DataGridView>(view, "landUse");
                // Each grid row takes the layer's file path and its imperviousness as text, one
                // row per layer.
                foreach (var layer in LandUse(shell))
                    grid.Rows.Add(layer.Key, layer.Value.ToString());
                // The rest value applies to the catchment area that no land use layer covers.
                TestShell.Set(view, "rest", "50");
                TestShell.Press(view, "calculate");

                // 40 m² at 80, the 20 m² of land use 2 not in land use 1 at 10, the rest (40 m²) at 50.
                Assert.Equal(54, (double)shell.Value("msm_Catchment", "C1", "ModelAImpArea"), 6);
                // C2 meets no land use polygon, so all of its 100 m² take the rest value.
                Assert.Equal(50, (double)shell.Value("msm_Catchment", "C2", "ModelAImpArea"), 6);
            }
        }

        [Fact]
        public void ProcessingSetsOneImperviousnessForModelB()
        {
            using (var shell = new TestShell())
            {
                var view = OpenProcessing(shell);
                TestShell.Set(view, "constant", "35");
                // The model choice decides which column receives the constant.
                TestShell.Find<ComboBox>(view, "model").SelectedItem = "B";
                TestShell.Press(view, "setConstant");

                Assert.Equal(35.0, shell.Value("msm_Catchment", "C1", "ModelBMIFlat"));
                Assert.Equal(35.0, shell.Value("msm_Catchment", "C2", "ModelBMIFlat"));
                // The Model A column stays DBNull, so setting one model's imperviousness leaves
                // the other model's column untouched.
                Assert.Equal(System.DBNull.Value, shell.Value("msm_Catchment", "C1", "ModelAImpArea"));
            }
        }

        [Fact]
        public void ProcessingWritesPollutantFractionsPerCatchment()
        {
            using (var shell = new TestShell())
            {
                OpenProcessing(shell);
                // Adds a pollutant row for a catchment ID that does not exist. The count of 4
                // below (2 catchments × 2 components) shows that this row does not survive the
                // run.
                shell.Row("msm_SWQPollutant", "Old", null, "CatchmentID", "Gone");
                var layers = LandUse(shell);
                // Adds a third entry alongside the two land use layers. Each pollutant list below
                // holds one fraction per entry, in the same order.
                layers["Catchment"] = 50;
                // Calls the processing service directly, without going through the form.
                shell.Shell.RootWorkItem.Services.Get<ICatchmentProcessing>().Imperviousnes(shell.ModuleWorkItem, layers,
                    new Dictionary<string, List<double>> { { "BOD", new List<double> { 1, 0, 0.5 } }, { "TSS ", new List<double> { 0, 0, 1 } } });

                var dataTables = shell.Shell.DataTables;
                var rows = dataTables["msm_SWQPollutant"].GetMUIDs();
                Assert.Equal(4, rows.Count);
                // Single makes the assertion fail if C1 has no row, or more than one row, for a
                // component. The "TSS " key keeps its trailing space and is looked up with it.
                System.Func<string, string> c1 = component => rows.Single(r => dataTables["msm_SWQPollutant"].GetString(r, "CatchmentID") == "C1"
                                                                        && dataTables["msm_SWQPollutant"].GetString(r, "ComponentID") == component);
                // C1's weights are 40, 20 and 40 m² of 100. BOD is 0.4·1 + 0.2·0 + 0.4·0.5 = 0.6,
                // and TSS is 0.4·1 = 0.4.
                Assert.Equal(0.6, dataTables["msm_SWQPollutant"].GetDouble(c1("BOD"), "FRCConc", true).Value, 6);
                Assert.Equal(0.4, dataTables["msm_SWQPollutant"].GetDouble(c1("TSS "), "FRCConc", true).Value, 6);
            }
        }

        /// <summary>
        /// From nodes are the NetTypeNo 1 nodes (N1, N2) and to nodes the NetTypeNo 2 nodes
        /// (M1–M4), as M2 with TypeNo 2 still being linked shows. Within the 6 m radius, N1 reaches
        /// M1 (3 m) and M3 (5 m) and N2 reaches M2 (5 m); M4 at 100 m is out of range.
        /// </summary>
        private static AutoConnectionForm OpenAutoConnection(TestShell shell)
        {
            shell.Row("msm_Node", "N1", "POINT(0 0)", "TypeNo", 1, "NetTypeNo", 1, "InvertLevel", 1.0);
            shell.Row("msm_Node", "N2", "POINT(20 0)", "TypeNo", 1, "NetTypeNo", 1, "InvertLevel", 2.0);
            shell.Row("msm_Node", "M1", "POINT(3 0)", "TypeNo", 1, "NetTypeNo", 2);
            shell.Row("msm_Node", "M2", "POINT(25 0)", "TypeNo", 2, "NetTypeNo", 2);
            shell.Row("msm_Node", "M3", "POINT(5 0)", "TypeNo", 1, "NetTypeNo", 2);
            shell.Row("msm_Node", "M4", "POINT(100 0)", "TypeNo", 1, "NetTypeNo", 2);
            shell.Click(Commands.CSToolAutoConnection);
            var view = (AutoConnectionForm)shell.ModuleWorkItem.SmartParts.Get("AutoConnection");
            TestShell.Set(view, "fromNodes", "1");
            TestShell.Set(view, "toNodes", "2");
            TestShell.Find<ComboBox>(view, "linkType").SelectedItem = "msm_Weir";
            TestShell.Set(view, "radius", "6");
            TestShell.Set(view, "prefix", "W");
            TestShell.Set(view, "levelOffset", "0.5");
            return view;
        }

        [Fact]
        public void AutoConnectionLinksNearestNodesUnlessLinkedAndSavesTheSelection()
        {
            using (var shell = new TestShell())
            {
                var view = OpenAutoConnection(shell);
                // This existing weir runs M1→N1, against the from/to direction, yet it still
                // counts as a link for that pair.
                shell.Row("msm_Weir", "W1", "LINESTRING(0 0, 3 0)", "_FromNodeID", "M1", "_ToNodeID", "N1");
                TestShell.Press(view, "connect");

                // N1's nearest (M1) is linked already; N2 gets M2 under the next free MUID.
                Assert.Equal(new[] { "W1", "W2" }, shell.Shell.DataTables["msm_Weir"].GetMUIDs());
                Assert.Equal("N2", shell.Value("msm_Weir", "W2", "_FromNodeID"));
                Assert.Equal("M2", shell.Value("msm_Weir", "W2", "_ToNodeID"));
                // The crest level is N2's invert of 2.0 plus the 0.5 level offset.
                Assert.Equal(2.5, shell.Value("msm_Weir", "W2", "CrestLevel"));
                Assert.Equal(new[] { "AutoConnection1 is saved as the selection of the new links." }, shell.Messages);
                var selection = shell.Shell.DataTables["m_Selection"];
                // The saved selection holds only the weir this run created, not the weir that
                // already existed.
                Assert.Equal(new[] { "W2" }, selection.GetDistinctStringsFilteredOrder("ItemMUID", "SelectionID", "AutoConnection1", true));
            }
        }

        [Fact]
        public void AutoConnectionLinksEveryNodeWithinTheRadiusWhenAskedTo()
        {
            using (var shell = new TestShell())
            {
                var view = OpenAutoConnection(shell);
                // "All" links every to node within the radius instead of only the nearest one.
                TestShell.Find<ComboBox>(view, "searchType").SelectedItem = "All";
                TestShell.Press(view, "connect");

                var weirs = shell.Shell.DataTables["msm_Weir"];
                Assert.Equal(new[] { "N1-M1", "N1-M3", "N2-M2" }, weirs.GetMUIDs().Select(w => weirs.GetString(w, "_FromNodeID") + "-" + weirs.GetString(w, "_ToNodeID")).OrderBy(p => p));
            }
        }

        [Fact]
        public void AutoConnectionLinksEachPairOnceInARun()
        {
            using (var shell = new TestShell())
            {
                // These nodes have no NetTypeNo, and the form keeps its default settings, which
                // write to msm_Link.
                shell.Row("msm_Node", "N1", "POINT(0 0)", "TypeNo", 1);
                shell.Row("msm_Node", "N2", "POINT(5 0)", "TypeNo", 1);
                shell.Row("msm_Node", "N3", "POINT(0 8)", "TypeNo", 1);
                shell.Click(Commands.CSToolAutoConnection);
                TestShell.Press((AutoConnectionForm)shell.ModuleWorkItem.SmartParts.Get("AutoConnection"), "connect");

                var links = shell.Shell.DataTables["msm_Link"];
                // N1's nearest node is N2 (5 m) and N2's nearest is N1 (5 m), the same pair, so
                // only one link is made. N3's nearest is N1 at 8 m, against 9.43 m to N2.
                Assert.Equal(new[] { "N1-N2", "N3-N1" }, links.GetMUIDs().Select(l => links.GetString(l, "_FromNodeID") + "-" + links.GetString(l, "_ToNodeID")).OrderBy(p => p));
            }
        }

        [Fact]
        public void AutoConnectionWarnsWhenANodeSetIsEmpty()
        {
            using (var shell = new TestShell())
            {
                var view = OpenAutoConnection(shell);
                // No node has NetTypeNo 3, so this set is empty.
                TestShell.Set(view, "fromNodes", "3");
                TestShell.Press(view, "connect");
                TestShell.Set(view, "fromNodes", "1");
                TestShell.Set(view, "toNodes", "3");
                TestShell.Press(view, "connect");

                // Each run with an empty set adds two messages, in this order.
                Assert.Equal(new[] { "No from nodes were found.", "No new connections were made.", "No to nodes were found.", "No new connections were made." }, shell.Messages);
                Assert.Empty(shell.Shell.DataTables["msm_Weir"].GetMUIDs());
            }
        }

        /// <summary>
        /// Sets every field on each call, using defaults for any not passed, so a setting such as
        /// maxDiameter or sqlFilter from one call never carries into the next.
        /// </summary>
        private static void Connect(Control view, string items, int connectionType, string maxDistance = "-1", string maxDiameter = "0", string sqlFilter = "", string targetPipe = "")
        {
            TestShell.Find<ComboBox>(view, "items").SelectedItem = items;
            TestShell.Find<ComboBox>(view, "connectionType").SelectedIndex = connectionType;
            TestShell.Set(view, "maxDistance", maxDistance);
            TestShell.Set(view, "maxDiameter", maxDiameter);
            TestShell.Set(view, "sqlFilter", sqlFilter);
            TestShell.Set(view, "targetPipe", targetPipe);
            TestShell.Press(view, "connect");
        }

        private static ConnectionWizard OpenConnectionWizard(TestShell shell)
        {
            shell.Click(Commands.ToolCatchmentConnectionCommand);
            return (ConnectionWizard)shell.ModuleWorkItem.SmartParts.Get("CatchmentConnectionView");
        }

        [Fact]
        public void ConnectionWizardConnectsLoadPointsByEachConnectionType()
        {
            using (var shell = new TestShell())
            {
                shell.Row("msm_Node", "N1", "POINT(0 0)");
                shell.Row("msm_Node", "N2", "POINT(10 0)");
                shell.Row("msm_Node", "N3", "POINT(6 -10)");
                shell.Row("msm_Node", "N4", "POINT(6 30)");
                shell.Row("msm_Link", "P1", "LINESTRING(0 0, 10 0)", "_FromNodeID", "N1", "_ToNodeID", "N2", "Diameter", 0.3);
                shell.Row("msm_Link", "P2", "LINESTRING(6 -10, 6 30)", "_FromNodeID", "N3", "_ToNodeID", "N4", "Diameter", 1.0);
                shell.Row("msm_Catchment", "C1", "POLYGON((4 -5, 15 -5, 15 3, 4 3, 4 -5))");
                // LP at (4.5, 2) is 4.92 m from N1 and 5.85 m from N2, and 2 m from P1 and 1.5 m
                // from P2. It also lies inside C1, which contains N2 but not N1.
                shell.Row("msm_LoadPoint", "LP", "POINT(4.5 2)");
                var view = OpenConnectionWizard(shell);
                var loads = shell.Shell.DataTables["msm_LoadPoint"];

                var results = new List<string>();
                Connect(view, "Load points", 0);
                results.Add(loads.GetString("LP", "NodeID"));
                Connect(view, "Load points", 1);
                results.Add(loads.GetString("LP", "NodeID"));
                // Type 2 takes P2 as the nearest pipe. Its end N3 is 12.1 m away, against 28.0 m
                // for N4.
                Connect(view, "Load points", 2);
                results.Add(loads.GetString("LP", "NodeID"));
                // The diameter limit drops P2 (1.0), leaving P1, whose nearer end is N1.
                Connect(view, "Load points", 2, maxDiameter: "0.5");
                results.Add(loads.GetString("LP", "NodeID"));
                // Nearest node; the node in the load's catchment; the nearer end of the nearest pipe,
                // and of the nearest pipe within the diameter.
                Assert.Equal(new[] { "N1", "N2", "N3", "N1" }, results);
                // Every node connection above records type 1.
                Assert.Equal("1", loads.GetString("LP", "LoadConnectionTypeNo"));

                // Only P1 passes Diameter < 0.5. The pipe connection sets type 2 and LinkID and
                // clears NodeID.
                Connect(view, "Load points", 4, sqlFilter: "Diameter < 0.5 AND MUID <> '{0}'");
                Assert.Equal(new[] { "2", "P1", "" }, new[] { "LoadConnectionTypeNo", "LinkID", "NodeID" }.Select(c => loads.GetString("LP", c)));

                // With a maximum distance of 1 m no node is in reach (the nearest is 4.92 m away).
                // The earlier pipe connection is cleared, and only type 1 remains.
                Connect(view, "Load points", 0, maxDistance: "1");
                Assert.Equal(new[] { "1", "", "" }, new[] { "LoadConnectionTypeNo", "LinkID", "NodeID" }.Select(c => loads.GetString("LP", c)));

                // Selected nodes do not restrict the pipes searched.
                shell.Shell.Map.SetSelectionMuids("msm_Node", new List<string> { "N1" });
                Connect(view, "Load points", 2);
                Assert.Equal("N3", loads.GetString("LP", "NodeID"));
            }
        }

        [Fact]
        public void ConnectionWizardConnectsStationsToTheNearestNode()
        {
            using (var shell = new TestShell())
            {
                shell.Row("msm_Node", "N1", "POINT(0 0)");
                shell.Row("msm_Node", "N2", "POINT(10 0)");
                shell.Row("m_Station", "S1", "POINT(8 1)");
                // S1 at (8, 1) is 2.24 m from N2 and 8.06 m from N1.
                Connect(OpenConnectionWizard(shell), "Stations", 0);

                Assert.Equal("N2", shell.Value("m_Station", "S1", "LocationID"));
                Assert.Equal(1L, shell.Value("m_Station", "S1", "LocationType"));
            }
        }

        [Fact]
        public void ConnectionWizardConnectsWaterDemandsByEachConnectionType()
        {
            using (var shell = new TestShell())
            {
                shell.Row("mw_Junction", "J1", "POINT(0 0)");
                shell.Row("mw_Junction", "J2", "POINT(10 0)");
                shell.Row("mw_Junction", "J3", "POINT(0 30)");
                shell.Row("mw_Junction", "J4", "POINT(10 30)");
                shell.Row("mw_Pipe", "WP1", "LINESTRING(0 0, 10 0)", "_FromNodeID", "J1", "_ToNodeID", "J2");
                shell.Row("mw_Pipe", "WP2", "LINESTRING(0 30, 10 30)", "_FromNodeID", "J3", "_ToNodeID", "J4");
                shell.Row("mw_DemAlloc", "D1", "POINT(3 1)");
                shell.Row("mw_DemAlloc", "D2", "POINT(8 1)");
                var view = OpenConnectionWizard(shell);
                var demands = shell.Shell.DataTables["mw_DemAlloc"];
                var lines = shell.Shell.DataTables["mw_DemAllocConn"];
                // Formats a demand as its type, junction, pipe and connection-line points. An
                // empty field leaves two spaces in a row, as in "J1  3".
                System.Func<string, string> connectionOf = d =>
                    string.Join(" ", demands.GetString(d, "ConnectionTypeNo"), demands.GetString(d, "JunctionID"), demands.GetString(d, "PipeID"),
                                string.Join(",", LinePoints(lines, d)));

                var results = new List<string>();
                foreach (var run in new[] { new { Type = 0, Target = "" }, new { Type = 1, Target = "" }, new { Type = 2, Target = "WP2" }, new { Type = 3, Target = "" } })
                {
                    // Each run starts with no connection lines and null connection columns, so no
                    // result can come from an earlier run. CloseSqlReader releases the reader that
                    // the UPDATE was sent through.
                    lines.MultiDelete(null, false);
                    shell.Shell.DataTables.DataSource.ExecuteSqlReader("UPDATE mw_DemAlloc SET ConnectionTypeNo = NULL, JunctionID = NULL, PipeID = NULL", null);
                    shell.Shell.DataTables.DataSource.CloseSqlReader();
                    Connect(view, "Water demands", run.Type, targetPipe: run.Target);
                    results.Add(connectionOf("D1") + " | " + connectionOf("D2"));
                }
                // Types 0 and 1 both link D1 to J1 and D2 to J2, the nearer junctions. Type 2 with
                // target WP2 uses the nearer ends of WP2, J3 and J4. Type 3 links both demands to
                // WP1 with a line ending at (5, 0), the middle of WP1, rather than at the point
                // nearest each demand.
                Assert.Equal(new[]
                {
                    "1 J1  3 1,0 0 | 1 J2  8 1,10 0",
                    "1 J1  3 1,0 0 | 1 J2  8 1,10 0",
                    "1 J3  3 1,0 30 | 1 J4  8 1,10 30",
                    "2  WP1 3 1,5 0 | 2  WP1 8 1,5 0",
                }, results);
            }
        }

        /// <summary>
        /// Returns no points when the demand has no connection line, so connectionOf still formats
        /// an unconnected demand.
        /// </summary>
        private static IEnumerable<string> LinePoints(LANNOLOR.Amelia.DataModule.Interface.Services.IMUTable lines, string muid)
        {
            var line = (LANNOLOR.Amelia.DataModule.Interface.Services.IMUGeomData)lines.Get(muid, false, true);
            return line == null ? new string[0] : LANNOLOR.Amelia.SharedComponents.GeoAPIHelper.GetLinePointsFromWKB(line.GeometryWKB).Select(p => p.X + " " + p.Y);
        }
    }
}
