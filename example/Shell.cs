// The host's part: a window with the ribbon pages and groups that the module expects, the dock
// workspace and the stand-in map, the root work item with the host services, the module loaded as
// the host loads it, and the host's events when a model opens and when the project is saved.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using LANNOLOR.Amelia.DataModule;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.Infrastructure.Interface.Enum;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.ProjectLoaderPFS.Interface.Service;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Commands;

namespace LANNOLOR.Amelia.Example
{
    /// <summary>
    /// Hosts the tools module in a window. The constructor builds the root work item, adds the
    /// data, map, layer, project-file and log services and the dock workspace, and registers ribbon
    /// pages and groups as UI extension sites, all before the module is loaded. After loading, it
    /// fires UpdateMenuTools as disabled, then OpenModel creates the project root and fires the
    /// hook, enable and map-initialized topics in that order. SaveProject fires
    /// BeforeProjectFileSave before the project root is written, and closing the form closes the
    /// data tables.
    /// </summary>
    public class Shell : Form
    {
        /// <summary>The tables with geometry that the map shows.</summary>
        public static readonly string[] MapTables =
        {
            "msm_Node", "msm_Link", "msm_Weir", "msm_Orifice", "msm_CurbInlet", "msm_Catchment", "msm_LoadPoint",
            "m_Station", "mw_DemAlloc", "mw_Junction", "mw_Pipe", "mw_DemAllocConn"
        };

        private readonly RibbonControl _ribbon = new RibbonControl();

        public Shell(string databaseFile)
        {
            Text = "Example shell - " + databaseFile;
            Width = 1200;
            Height = 800;
            RootWorkItem = new WorkItem();
            DataTables = new DataTableContainer(databaseFile);
            // The project file sits next to the database under the same name with the extension
            // changed, so "model.sqlite" gives the full path of "model.prj".
            ProjectFile = new ProjectFileOperations { ProjectFilePath = Path.ChangeExtension(Path.GetFullPath(databaseFile), ".prj") };
            Map = new MapPanel(DataTables, MapTables) { Dock = DockStyle.Left, Width = 280 };
            Workspace = new DockManagerWorkspace { Dock = DockStyle.Fill };

            // These services and the workspace are registered before the module is loaded below,
            // so they are already there when it loads.
            RootWorkItem.Services.Add<IDataTableContainer>(DataTables);
            RootWorkItem.Services.Add<IMapViewAccessor>(Map);
            RootWorkItem.Services.Add<IMapViewLayers>(new AsciiGridLayers());
            RootWorkItem.Services.Add<IProjectFileOperations>(ProjectFile);
            RootWorkItem.Services.Add<ILogService>(new ConsoleLogService());
            RootWorkItem.Workspaces.Add(Workspace, WorkspaceNames.DockManagerWorkspace);

            // "ProjectGroup" is a group that only this shell registers, and it holds the save
            // button added below.
            AddPage("HomePage", "Home", UIExtensionSiteNames.ManageModelGroup, UIExtensionSiteNames.ModelReportGroup,
                    UIExtensionSiteNames.AdvancedSelectionGroup, UIExtensionSiteNames.MapNavigateGroup, "ProjectGroup");
            AddPage(UIExtensionSiteNames.ToolsPage, "Tools");
            AddPage(UIExtensionSiteNames.CatchmentsLoadsPage, "Catchments and loads");
            AddPage(UIExtensionSiteNames.FloodingCouplingsPage, "Flooding and couplings");
            AddPage(UIExtensionSiteNames.RunPage, "Run", UIExtensionSiteNames.RunSimulationGroup);
            var save = new BarButtonItem { Caption = "Save project", Hint = "Save project" };
            save.ItemClick += (s, e) => SaveProject();
            // This indexes a site that only exists because the AddPage call above registered
            // "ProjectGroup".
            RootWorkItem.UIExtensionSites["ProjectGroup"].Add(save);

            // The Fill workspace is added first because WinForms docks from the last added control
            // back. That way the ribbon and the left map take their space before the workspace
            // fills what is left.
            Controls.Add(Workspace);
            Controls.Add(Map);
            Controls.Add(_ribbon);

            // The module is loaded only after all the sites and services above exist.
            new LANNOLOR.Amelia.Tools.Module(RootWorkItem).Load();
            // No model is open until the host opens one.
            RootWorkItem.EventTopics[EventTopicNames.UpdateMenuTools].Fire(this, new EventArgs<CommandStatus>(CommandStatus.Disabled));
            OpenModel();
        }

        public WorkItem RootWorkItem { get; private set; }
        public DataTableContainer DataTables { get; private set; }
        public ProjectFileOperations ProjectFile { get; private set; }
        public ProjectRootNode ProjectRoot { get; private set; }
        public MapPanel Map { get; private set; }
        public DockManagerWorkspace Workspace { get; private set; }

        /// <summary>What the host does once the model is open.</summary>
        public void OpenModel()
        {
            // ProjectRoot stays null until this runs, and SaveProject writes through it. The
            // constructor calls OpenModel so that it is set.
            ProjectRoot = new ProjectRootNode(ProjectFile.ProjectFilePath);
            // The module is hooked to the project root before tools are enabled and before the map
            // is reported as initialized.
            RootWorkItem.EventTopics[EventTopicNames.HookModuleToProjectRoot].Fire(this, new HookModuleEventArgs(ProjectRoot));
            RootWorkItem.EventTopics[EventTopicNames.UpdateMenuTools].Fire(this, new EventArgs<CommandStatus>(CommandStatus.Enabled));
            RootWorkItem.EventTopics[EventTopicNames.MapInitialized].Fire(this, new EventArgs<InvokeReason>(InvokeReason.None));
        }

        /// <summary>Lets the modules prepare their data, then writes the project file.</summary>
        public void SaveProject()
        {
            // Modules get the path and can put their data into the project root before the next
            // line writes it.
            RootWorkItem.EventTopics[EventTopicNames.BeforeProjectFileSave].Fire(this, new EventArgs<string>(ProjectFile.ProjectFilePath));
            ProjectRoot.Save(ProjectFile.ProjectFilePath);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // The data tables are closed after the base close handling has run.
            DataTables.Close();
        }

        private void AddPage(string siteName, string text, params string[] groupSites)
        {
            var page = new RibbonPage(text);
            _ribbon.TabPages.Add(page);
            RootWorkItem.UIExtensionSites.RegisterSite(siteName, page);
            // A group's caption comes from its site name. Every "Group" is removed, and a space
            // goes before each capital that is not at a word start, so a name such as
            // "RunSimulationGroup" gives "Run Simulation".
            foreach (string groupSite in groupSites)
                RootWorkItem.UIExtensionSites.RegisterSite(groupSite, page.Add(new RibbonPageGroup(Regex.Replace(groupSite.Replace("Group", ""), "(\\B[A-Z])", " $1"))));
        }

        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // As the host does, an exception in a handler is shown and the shell keeps running.
            Application.ThreadException += (sender, e) => MessageBox.Show(e.Exception.Message);
            // With no argument the shell opens "model.sqlite" relative to the working directory.
            Application.Run(new Shell(args.Length > 0 ? args[0] : "model.sqlite"));
        }
    }
}
