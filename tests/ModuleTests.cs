/*
 * Checks what loading the tool module leaves in a shown shell: the services on the root work item,
 * the UI extension sites, and the ribbon groups with their captions, order and enabled state. It
 * also checks that a view command reuses one smart part and one tab. Lastly, the UpdateMenuTools
 * event must switch command and button state for every command except Exit and Help About.
 */
using System.Linq;
using DevExpress.XtraBars;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.Tools.GeneralSQLTool;
using LANNOLOR.Amelia.Tools.Interface.Services;
using Microsoft.Practices.CompositeUI.Commands;
using Xunit;

namespace LANNOLOR.Amelia.Tools.Tests
{
    public class ModuleTests
    {
        [Fact]
        public void LoadRegistersServicesSitesAndButtons()
        {
            using (var shell = new TestShell())
            {
                // Services are looked up on the root work item, where the module is expected to
                // have registered them.
                var services = shell.Shell.RootWorkItem.Services;
                Assert.NotNull(services.Get<IBookmarkToolService>());
                Assert.NotNull(services.Get<ICatchmentUtils>());
                Assert.NotNull(services.Get<IGeocoding>());
                Assert.NotNull(services.Get<ICatchmentSlope>());
                Assert.NotNull(services.Get<IAutoLabeling>());
                Assert.NotNull(services.Get<IAutoConnection>());
                Assert.NotNull(services.Get<ICrsGeneration>());
                Assert.NotNull(services.Get<ILateralSnap>());
                Assert.NotNull(services.Get<ICatchmentProcessing>());

                // The site name is passed as the assertion message, so a failure names the missing
                // site.
                foreach (string site in new[] { "BasicToolGroup", "CatchmentToolGroup", "Coupling1D2DToolGroup", "DualDrainageGroup", "CSToolGroup", "LoadAllocationToolGroup", "SimBoundaryGroup", "ImportToolGroup", "SimResultViewGroup" })
                    Assert.True(shell.Shell.RootWorkItem.UIExtensionSites.Contains(site), site);

                // Captions are compared in ribbon order, so reordering buttons inside a group
                // fails these checks.
                Assert.Equal(new[] { "Interpolation", "SQL", "Profile Plot" }, shell.Group("Basic tools").ItemLinks.Select(l => l.Item.Caption));
                Assert.Equal(new[] { "Cross section generation", "Lateral snapping", "Auto connection" }, shell.Group("Dual drainage").ItemLinks.Select(l => l.Item.Caption));
                // Only the Catchment group's count is checked, plus that its fourth link, index 3,
                // starts a new visual group.
                Assert.Equal(8, shell.Group("Catchment").ItemLinks.Count);
                Assert.Equal(new[] { "Clone database ...", "Submodel manager", "Simplification" }, shell.Group("Manage Model").ItemLinks.Select(l => l.Item.Caption));
                Assert.True(shell.Group("Catchment").ItemLinks[3].BeginGroup);
                // Right after loading, every CS toolbox button is enabled, while every Dual
                // drainage button starts disabled.
                Assert.True(shell.Group("CS toolbox").ItemLinks.All(l => l.Item.Enabled));
                Assert.True(shell.Group("Dual drainage").ItemLinks.All(l => !l.Item.Enabled));
            }
        }

        [Fact]
        public void ViewCommandOpensItsViewOnce()
        {
            using (var shell = new TestShell())
            {
                // A second click must return the same smart part under the same name and leave
                // exactly one tab, with that view selected.
                shell.Click(Commands.ToolSQLCommandCommand);
                var view = shell.ModuleWorkItem.SmartParts.Get("GeneralSQLCommand");
                Assert.IsType<GeneralSQLForm>(view);
                shell.Click(Commands.ToolSQLCommandCommand);
                Assert.Same(view, shell.ModuleWorkItem.SmartParts.Get("GeneralSQLCommand"));
                Assert.Single(shell.Shell.Workspace.TabPages.Cast<object>());
                Assert.Same(view, shell.Shell.Workspace.SelectedTab.Controls[0]);
            }
        }

        [Fact]
        public void UpdateMenuToolsSwitchesEveryCommandButExitAndHelpAbout()
        {
            using (var shell = new TestShell())
            {
                var commands = shell.ModuleWorkItem.Commands;
                // Exit and Help About are enabled first, so their staying enabled after a Disabled
                // event shows they are skipped.
                commands[CommandNames.ExitCommand].Status = CommandStatus.Enabled;
                commands[CommandNames.HelpAboutCommand].Status = CommandStatus.Enabled;
                var topic = shell.Shell.RootWorkItem.EventTopics[EventTopicNames.UpdateMenuTools];

                topic.Fire(this, new EventArgs<CommandStatus>(CommandStatus.Disabled));
                // Requiring more than 30 remaining commands shows the module's own commands are
                // part of the set.
                var tools = commands.Where(c => c.Key != CommandNames.ExitCommand && c.Key != CommandNames.HelpAboutCommand).ToList();
                Assert.True(tools.Count > 30);
                Assert.All(tools, c => Assert.Equal(CommandStatus.Disabled, c.Value.Status));
                // Both the command status and each invoker's BarItem.Enabled are checked, because
                // the event must switch the ribbon items too.
                Assert.All(tools.SelectMany(c => c.Value.Invokers), i => Assert.False(((BarItem)i).Enabled));
                Assert.Equal(CommandStatus.Enabled, commands[CommandNames.ExitCommand].Status);
                Assert.Equal(CommandStatus.Enabled, commands[CommandNames.HelpAboutCommand].Status);

                // Firing Enabled afterwards must turn every invoker back on.
                topic.Fire(this, new EventArgs<CommandStatus>(CommandStatus.Enabled));
                Assert.All(tools.SelectMany(c => c.Value.Invokers), i => Assert.True(((BarItem)i).Enabled));
            }
        }
    }
}
