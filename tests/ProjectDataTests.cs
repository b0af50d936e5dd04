/*
 * Checks two tools whose data outlives a single view. Bookmarks of the map extent are driven both
 * through IBookmarkToolService and through the bookmark view. Profile plot settings are written to
 * the project file and read back from it across a shell reopen.
 */
using System.Collections.Generic;
using System.IO;
using LANNOLOR.Amelia.Tools.BookmarkUI;
using LANNOLOR.Amelia.Tools.Interface.Services;
using LANNOLOR.Amelia.Tools.ProfilePlotUI;
using Xunit;

namespace LANNOLOR.Amelia.Tools.Tests
{
    public class ProjectDataTests
    {
        [Fact]
        public void BookmarksKeepTheMapExtentThroughTheServiceAndTheView()
        {
            using (var shell = new TestShell())
            {
                // All three nodes span x from -4 to 10 and y from 0 to 20; N1 and N2 alone span 0
                // to 10 and 0 to 5.
                shell.Row("msm_Node", "N1", "POINT(0 0)");
                shell.Row("msm_Node", "N2", "POINT(10 5)");
                shell.Row("msm_Node", "N3", "POINT(-4 20)");
                var bookmarks = shell.Shell.RootWorkItem.Services.Get<IBookmarkToolService>();

                shell.Shell.Map.SetSelectionMuids("msm_Node", new List<string> { "N1", "N2" });
                // AddBookmark from the service records the extent of the selected nodes under the
                // name Bookmark 1, as the lookup below shows.
                bookmarks.AddBookmark();
                shell.Click(Commands.ToolBookmarkCommand);
                var view = (BookmarkForm)shell.Shell.Workspace.SelectedTab.Controls[0];
                // With the selection empty, the bookmark added from the view as All covers every
                // node instead.
                shell.Shell.Map.SetSelectionMuids("msm_Node", new List<string>());
                TestShell.Set(view, "name", "All");
                TestShell.Press(view, "add");

                var selected = bookmarks.GetBookmark("Bookmark 1");
                Assert.Equal(new[] { 0.0, 0, 10, 5 }, new[] { selected.MinX, selected.MinY, selected.MaxX, selected.MaxY });
                var all = bookmarks.GetBookmark("All");
                Assert.Equal(new[] { -4.0, 0, 10, 20 }, new[] { all.MinX, all.MinY, all.MaxX, all.MaxY });
                // An unknown name returns null rather than throwing.
                Assert.Null(bookmarks.GetBookmark("Unknown"));
                Assert.Equal(2, TestShell.Find<System.Windows.Forms.ListBox>(view, "bookmarks").Items.Count);

                // After the tab is closed, ShowForm brings back the same view instance instead of
                // building a new one.
                shell.Shell.Workspace.TabPages.Clear();
                bookmarks.ShowForm();
                Assert.Same(view, shell.Shell.Workspace.SelectedTab.Controls[0]);
            }
        }

        [Fact]
        public void ProfilePlotSettingsAreSavedOnceTheViewIsOpenAndLoadedOnTheNextOpen()
        {
            using (var shell = new TestShell())
            {
                // The project file of a new shell holds only a ProfilePlot section with
                // SubnodeCount=0 until the view has been opened.
                string project = shell.Shell.ProjectFile.ProjectFilePath;
                shell.Shell.SaveProject();
                Assert.Equal(new[] { "[ProfilePlot]", "SubnodeCount=0" }, File.ReadAllLines(project));

                shell.Click(Commands.ToolProfilePlotCommand);
                var view = (ProfilePlotForm)shell.ModuleWorkItem.SmartParts.Get("ProfilePlot");
                view.ProfilePlotAppearance.Title = "Main street";
                view.ProfilePlotAppearance.ShowGrid = false;
                // Saving twice must still give one ProfilePlot_1 section, so each save rewrites
                // the settings rather than appending them.
                shell.Shell.SaveProject();
                shell.Shell.SaveProject();

                // ShowGroundLevel=True is saved although the test never sets it, so unchanged
                // values are written too.
                var saved = new[] { "[ProfilePlot]", "SubnodeCount=1", "[ProfilePlot_1]", "Title=Main street", "ShowGrid=False", "ShowGroundLevel=True" };
                Assert.Equal(saved, File.ReadAllLines(project));

                // Saving after a reopen, before the view is opened again, must keep the stored
                // settings instead of writing SubnodeCount=0.
                shell.Reopen();
                shell.Shell.SaveProject();
                Assert.Equal(saved, File.ReadAllLines(project));
                // Opening the view after the reopen loads the saved title and grid flag into its
                // appearance.
                shell.Click(Commands.ToolProfilePlotCommand);
                view = (ProfilePlotForm)shell.ModuleWorkItem.SmartParts.Get("ProfilePlot");
                Assert.Equal("Main street", view.ProfilePlotAppearance.Title);
                Assert.False(view.ProfilePlotAppearance.ShowGrid);
            }
        }
    }
}
