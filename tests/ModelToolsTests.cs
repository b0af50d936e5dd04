/*
 * Drives the tool module through a TestShell. Each test seeds rows into a fresh model database. It
 * then clicks ribbon commands or presses buttons inside the views those commands open. Finally it
 * checks what reaches the map, the command states, the database or the captured message boxes.
 * Highlighted and selected items are compared as ordered lists, so the expected orders are part of
 * what is checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.Infrastructure.Interface.Enum;
using LANNOLOR.Amelia.Tools.GeneralSQLTool;
using LANNOLOR.Amelia.Tools.SelectionUI;
using LANNOLOR.Amelia.Tools.StormWater;
using LANNOLOR.Amelia.Tools.SubmodelManagerUI;
using Microsoft.Practices.CompositeUI.Commands;
using Xunit;

namespace LANNOLOR.Amelia.Tools.Tests
{
    public class ModelToolsTests
    {
        [Fact]
        public void CatchmentButtonsHighlightConnectedThenDisconnectedCatchments()
        {
            using (var shell = new TestShell())
            {
                // All five catchments share one square, so only their connection rows tell them
                // apart.
                foreach (string muid in new[] { "C1", "C2", "C3", "C4", "C5" })
                    shell.Row("msm_Catchment", muid, "POLYGON((0 0, 10 0, 10 10, 0 10, 0 0))");
                // K1 ties C1 to node N1 with type 1, and K4 ties C4 to link L1 with type 3; these
                // two are the catchments the connected button is expected to highlight.
                shell.Row("msm_CatchCon", "K1", null, "CatchID", "C1", "TypeNo", 1, "NodeID", "N1");
                // K2 is set inactive through Active 0, K3 is type 1 with only a link ID, and K5 is
                // type 1 with an empty node ID; each of their catchments is expected to be
                // reported as disconnected.
                shell.Row("msm_CatchCon", "K2", null, "CatchID", "C2", "TypeNo", 2, "LinkID", "L1", "Active", 0);
                shell.Row("msm_CatchCon", "K3", null, "CatchID", "C3", "TypeNo", 1, "LinkID", "L1");
                shell.Row("msm_CatchCon", "K4", null, "CatchID", "C4", "TypeNo", 3, "LinkID", "L1");
                shell.Row("msm_CatchCon", "K5", null, "CatchID", "C5", "TypeNo", 1, "NodeID", "");

                // The second assertion sees only the disconnected set, so each click replaces the
                // highlight rather than adding to it.
                shell.Click(Commands.ToolCatchmentConnectedShowCommand);
                // Items come back as table name, colon and MUID, in the order the rows were added,
                // which here is also MUID order.
                Assert.Equal(new[] { "msm_Catchment: C1", "msm_Catchment: C4" }, shell.Shell.Map.HighlightedItems);
                shell.Click(Commands.ToolCatchmentDisconnectedShowCommand);
                Assert.Equal(new[] { "msm_Catchment: C2", "msm_Catchment: C3", "msm_Catchment: C5" }, shell.Shell.Map.HighlightedItems);
            }
        }

        [Fact]
        public void LoadButtonsHighlightConnectedThenDisconnectedLoads()
        {
            using (var shell = new TestShell())
            {
                // Type 1 loads are expected to count through NodeID and type 2 loads through
                // LinkID. P2 names a node but is type 2, so it is expected among the disconnected
                // ones.
                shell.Row("msm_LoadPoint", "P1", "POINT(1 1)", "LoadConnectionTypeNo", 1, "NodeID", "N1");
                shell.Row("msm_LoadPoint", "P2", "POINT(2 2)", "LoadConnectionTypeNo", 2, "NodeID", "N1");
                shell.Row("msm_LoadPoint", "P3", "POINT(3 3)", "LoadConnectionTypeNo", 2, "LinkID", "L1");
                // P4 has a node but Active 0, and P5 and P6 hold empty IDs; all three are expected
                // to count as disconnected.
                shell.Row("msm_LoadPoint", "P4", "POINT(4 4)", "LoadConnectionTypeNo", 1, "NodeID", "N1", "Active", 0);
                shell.Row("msm_LoadPoint", "P5", "POINT(5 5)", "LoadConnectionTypeNo", 1, "NodeID", "");
                shell.Row("msm_LoadPoint", "P6", "POINT(6 6)", "LoadConnectionTypeNo", 2, "LinkID", "");

                shell.Click(Commands.ToolLoadShowConnectedCommand);
                Assert.Equal(new[] { "msm_LoadPoint: P1", "msm_LoadPoint: P3" }, shell.Shell.Map.HighlightedItems);
                shell.Click(Commands.ToolLoadShowDisconnectedCommand);
                Assert.Equal(new[] { "msm_LoadPoint: P2", "msm_LoadPoint: P4", "msm_LoadPoint: P5", "msm_LoadPoint: P6" }, shell.Shell.Map.HighlightedItems);
            }
        }

        [Fact]
        public void OverlapAndGapButtonsAskTheMapToDraw()
        {
            using (var shell = new TestShell())
            {
                // No rows are seeded, because the overlap and gap commands are only checked for
                // the draw request they leave on the map.
                shell.Click(Commands.ToolCatchmentOverlapCommand);
                Assert.Equal("Drawn: catchment overlaps", shell.Shell.Map.LastDrawRequest);
                shell.Click(Commands.ToolCatchmentGapCommand);
                Assert.Equal("Drawn: catchment gaps", shell.Shell.Map.LastDrawRequest);
            }
        }

        [Fact]
        public void ResultButtonsFollowTheEngineModeFileElseTheProjectFile()
        {
            using (var shell = new TestShell())
            {
                // Command statuses are recomputed when MapInitialized fires, so the test fires it
                // after every change to the configuration or the files.
                var commands = shell.ModuleWorkItem.Commands;
                var mapInitialized = shell.Shell.RootWorkItem.EventTopics[EventTopicNames.MapInitialized];
                // RunEngineMode 2 makes the result buttons read the msm_RRProject row. Its error
                // log exists but its summary file is never written, so the error log button is
                // enabled and the summary button disabled.
                shell.Row("m_Configuration", "RunEngineMode", null, "valueint", 2);
                shell.Row("msm_RRProject", "RR", null, "ErrorLogFile", "rr_log.html", "SummaryFile", "rr_summary.html");
                // The HD row names an error log but no summary file; it is read once the mode is
                // switched to 1.
                shell.Row("msm_HDProject", "HD", null, "ErrorLogFile", "hd_log.html");
                // The files are written inside the shell's folder next to model.sqlite, which is
                // where the result buttons are expected to find them.
                File.WriteAllText(shell.File("rr_log.html"), "log");
                File.WriteAllText(shell.File("hd_log.html"), "log");

                mapInitialized.Fire(this, new EventArgs<InvokeReason>(InvokeReason.None));
                Assert.Equal(CommandStatus.Enabled, commands[Commands.ToolErrorLogCommand].Status);
                Assert.Equal(CommandStatus.Disabled, commands[Commands.ToolSummaryCommand].Status);

                // Engine mode 1 reads msm_HDProject; without its summary the project's one counts.
                shell.Shell.DataTables["m_Configuration"].SetValueByCommand("RunEngineMode", "valueint", "1");
                // With the HD log gone, the error log button must turn off; model_Summary.html
                // carries the database file's base name.
                File.Delete(shell.File("hd_log.html"));
                File.WriteAllText(shell.File("model_Summary.html"), "summary");
                mapInitialized.Fire(this, new EventArgs<InvokeReason>(InvokeReason.None));
                Assert.Equal(CommandStatus.Disabled, commands[Commands.ToolErrorLogCommand].Status);
                Assert.Equal(CommandStatus.Enabled, commands[Commands.ToolSummaryCommand].Status);

                // Running the command while the log is missing shows a message box, which the
                // dialog closer answers and records in Messages.
                commands[Commands.ToolErrorLogCommand].Execute();
                Assert.Equal(new[] { "Error log file doesn't exist" }, shell.Messages);
            }
        }

        [Fact]
        public void ErrorLogButtonHandsTheFileToTheViewer()
        {
            using (var shell = new TestShell())
            {
                // A small shell script named xdg-open is put first on PATH. It writes its first
                // argument to opened.txt, so the test can read which file the command asked to
                // open.
                string path = Environment.GetEnvironmentVariable("PATH");
                string opened = shell.File("opened.txt");
                File.WriteAllText(shell.File("xdg-open"), "#!/bin/sh\nprintf %s \"$1\" > \"" + opened + "\"\n");
                // File.WriteAllText does not set the executable bit, so chmod +x is run and
                // awaited before the script can be launched.
                System.Diagnostics.Process.Start("chmod", "+x \"" + shell.File("xdg-open") + "\"").WaitForExit();
                // No project rows are seeded, so the command is expected to open
                // model_ErrorLog.html, named after the database's base name.
                File.WriteAllText(shell.File("model_ErrorLog.html"), "log");
                Environment.SetEnvironmentVariable("PATH", shell.Folder + ":" + path);
                try
                {
                    shell.ModuleWorkItem.Commands[Commands.ToolErrorLogCommand].Execute();
                    // The script runs as a separate process, so the test polls up to 100 times at
                    // 50 ms, about five seconds, until the output file appears.
                    for (int i = 0; i < 100 && !File.Exists(opened); i++)
                        System.Threading.Thread.Sleep(50);
                    Assert.Equal(shell.File("model_ErrorLog.html"), File.ReadAllText(opened));
                }
                finally
                {
                    // PATH is restored in finally, so the script folder, which is deleted with the
                    // shell, never stays on the search path for later tests.
                    Environment.SetEnvironmentVariable("PATH", path);
                }
            }
        }

        [Fact]
        public void SqlToolRunsStatementsAndRefusesScenarios()
        {
            using (var shell = new TestShell())
            {
                // One node with InvertLevel 1.5 gives the UPDATE exactly one row to change and the
                // SELECT one row to read back.
                shell.Row("msm_Node", "N1", "POINT(0 0)", "InvertLevel", 1.5);
                shell.Click(Commands.ToolSQLCommandCommand);
                var view = (GeneralSQLForm)shell.ModuleWorkItem.SmartParts.Get("GeneralSQLCommand");

                // Set writes the text box, and Press clicks the button and pumps pending messages,
                // so the label is current when it is read.
                TestShell.Set(view, "sql", "UPDATE msm_Node SET InvertLevel = 2.5");
                TestShell.Press(view, "run");
                Assert.Equal("1 rows changed", TestShell.Find<System.Windows.Forms.Label>(view, "message").Text);
                TestShell.Set(view, "sql", "SELECT MUID, InvertLevel FROM msm_Node");
                TestShell.Press(view, "run");
                // The select result is exposed as a DataTable on the view; its first row holds the
                // MUID and the updated 2.5.
                Assert.Equal(new object[] { "N1", 2.5 }, view.Result.Rows[0].ItemArray);
                TestShell.Set(view, "sql", "SELECT MUID FROM nowhere");
                TestShell.Press(view, "run");
                // SQLite errors are shown in the message label instead of being thrown; only a
                // substring of the text is checked.
                Assert.Contains("no such table", TestShell.Find<System.Windows.Forms.Label>(view, "message").Text);

                // A scenario with a ParentID is a child scenario; once one exists, the command
                // refuses to open the tool.
                shell.Row("m_Scenario", "Child", null, "ParentID", "Base");
                // Clearing the tab pages first lets the Empty assertion prove that the refused
                // click opened no view, since the earlier view would otherwise still be shown.
                shell.Shell.Workspace.TabPages.Clear();
                shell.Click(Commands.ToolSQLCommandCommand);
                Assert.Equal(new[] { "SQL tool is only funtional when no child scenarios exist." }, shell.Messages);
                Assert.Empty(shell.Shell.Workspace.TabPages);
            }
        }

        [Fact]
        public void SelectionManagerAppliesASavedSelectionToTheMap()
        {
            using (var shell = new TestShell())
            {
                // Two links are saved as the named selection Mine directly into m_Selection, so
                // the manager has exactly one entry to list.
                shell.Row("msm_Link", "L1", "LINESTRING(0 0, 1 1)");
                shell.Row("msm_Link", "L2", "LINESTRING(1 1, 2 2)");
                ((IMSSelectionTable)shell.Shell.DataTables["m_Selection"]).SaveSelection("Mine", "msm_Link", new List<string> { "L1", "L2" });

                shell.Click(Commands.ToolSelectManagerCommand);
                var view = (SelectionForm)shell.ModuleWorkItem.SmartParts.Get("SelectionManager");
                var list = TestShell.Find<System.Windows.Forms.ListBox>(view, "selections");
                Assert.Equal(new[] { "Mine" }, list.Items.Cast<string>());
                // Choosing Mine and pressing apply must leave exactly L1 and L2 selected on the
                // link layer.
                list.SelectedIndex = 0;
                TestShell.Press(view, "apply");
                Assert.Equal(new[] { "L1", "L2" }, shell.Shell.Map.GetSelectedMuids("msm_Link"));
            }
        }

        [Fact]
        public void CloneDatabaseCopiesTheModelAndRefusesABlankName()
        {
            using (var shell = new TestShell())
            {
                shell.Row("msm_Node", "N1", "POINT(0 0)");
                // The presenter is built directly and handed the module's work item, so cloning is
                // tested without its dialog.
                var presenter = new CloneDatabasePresenter { WorkItem = shell.ModuleWorkItem };

                // A name of only whitespace counts as blank: the call returns false and shows one
                // message box.
                Assert.False(presenter.CloneDatabase(" "));
                Assert.Equal(new[] { "The database name must not be blank." }, shell.Messages);

                // The copy lies inside the test folder, so it is removed with everything else when
                // the shell is disposed.
                string copy = shell.File("copy.sqlite");
                Assert.True(presenter.CloneDatabase(copy));
                // The clone is opened as a separate container to show the node row was copied. It
                // is closed again before the folder is deleted.
                var cloned = new LANNOLOR.Amelia.DataModule.DataTableContainer(copy);
                Assert.Equal(new[] { "N1" }, cloned["msm_Node"].GetMUIDs());
                cloned.Close();
            }
        }

        [Fact]
        public void SequentialLabelingRenamesTheSelectedNodes()
        {
            using (var shell = new TestShell())
            {
                // X is never selected, so it shows that labeling leaves unselected nodes alone.
                foreach (string muid in new[] { "A", "B", "C", "X" })
                    shell.Row("msm_Node", muid, "POINT(0 0)");
                shell.Click(Commands.CSToolSequentialLabeling);
                var view = (AutoLabelingForm)shell.ModuleWorkItem.SmartParts.Get("SequentialLabeling");
                // With prefix N, three digits and start number 7, the example reads N007: 7 padded
                // to three digits after the prefix.
                TestShell.Set(view, "prefix", "N");
                TestShell.Set(view, "digits", "3");
                TestShell.Set(view, "startNumber", "7");
                Assert.Equal("N007", TestShell.Find<System.Windows.Forms.Label>(view, "example").Text);

                // A layer other than nodes or links labels nothing and leaves every selection as it is.
                var autoLabeling = shell.Shell.RootWorkItem.Services.Get<Interface.Services.IAutoLabeling>();
                Assert.Equal(0, autoLabeling.ProcessLabeling(shell.ModuleWorkItem, false, 2, "N007", "N", "", 7, 3));
                // Pressing label with no nodes selected shows one message box and renames nothing.
                TestShell.Press(view, "label");
                Assert.Equal(new[] { "No corresponding elements were selected in the current network. Select the nodes or links according to the specified Map Layer to label and try again." }, shell.Messages);

                // Three of the four nodes are selected out of MUID order. Only the sorted set of
                // names is checked afterwards, not which node got which label.
                shell.Shell.Map.SetSelectionMuids("msm_Node", new List<string> { "C", "A", "B" });
                TestShell.Press(view, "label");
                // Calling the layer 2 labeling again after the rename must leave both the new
                // names and the selection as they are, as the two assertions show.
                autoLabeling.ProcessLabeling(shell.ModuleWorkItem, false, 2, "N007", "N", "", 7, 3);
                Assert.Equal(new[] { "N007", "N008", "N009", "X" }, shell.Shell.DataTables["msm_Node"].GetMUIDs().OrderBy(m => m));
                // The map selection follows the renamed nodes, so it lists the new labels instead
                // of C, A and B.
                Assert.Equal(new[] { "N007", "N008", "N009" }, shell.Shell.Map.GetSelectedMuids("msm_Node"));
            }
        }

        [Fact]
        public void SequentialLabelingRenamesNothingWhenALabelIsHeldByAnUnselectedNode()
        {
            using (var shell = new TestShell())
            {
                // N1 and N2 are selected and, from start number 2, would take N2 and N3. N3,
                // however, belongs to the unselected third node.
                foreach (string muid in new[] { "N1", "N2", "N3" })
                    shell.Row("msm_Node", muid, "POINT(0 0)");
                shell.Shell.Map.SetSelectionMuids("msm_Node", new List<string> { "N1", "N2" });
                shell.Click(Commands.CSToolSequentialLabeling);
                var view = (AutoLabelingForm)shell.ModuleWorkItem.SmartParts.Get("SequentialLabeling");
                TestShell.Set(view, "prefix", "N");
                TestShell.Set(view, "startNumber", "2");
                TestShell.Press(view, "label");

                // The whole run is refused: one message names the clashing label and every MUID
                // stays as it was.
                Assert.Equal(new[] { "A node already exists with the label:N3" }, shell.Messages);
                Assert.Equal(new[] { "N1", "N2", "N3" }, shell.Shell.DataTables["msm_Node"].GetMUIDs().OrderBy(m => m));
            }
        }

        [Fact]
        public void SequentialLabelingFreesLabelsHeldBySelectedNodes()
        {
            using (var shell = new TestShell())
            {
                // N2 is both added and selected before N1, at x = 2 and x = 1, so the positions
                // afterwards show which node received which label.
                shell.Row("msm_Node", "N2", "POINT(2 0)");
                shell.Row("msm_Node", "N1", "POINT(1 0)");
                shell.Shell.Map.SetSelectionMuids("msm_Node", new List<string> { "N2", "N1" });
                shell.Click(Commands.CSToolSequentialLabeling);
                var view = (AutoLabelingForm)shell.ModuleWorkItem.SmartParts.Get("SequentialLabeling");
                TestShell.Set(view, "prefix", "N");
                // Only the prefix is set, and with the form's defaults the two labels come out as
                // N1 and N2. Labels held by selected nodes count as free, so no message appears.
                TestShell.Press(view, "label");

                Assert.Empty(shell.Messages);
                // The node at x = 1 is now named N2 and the one at x = 2 is N1: the node added and
                // selected first received the first label.
                Assert.Equal(1.0, ((IMUGeomTable)shell.Shell.DataTables["msm_Node"]).GetPosition("N2").X);
                Assert.Equal(2.0, ((IMUGeomTable)shell.Shell.DataTables["msm_Node"]).GetPosition("N1").X);
            }
        }
    }
}
