/*
 * Adds a set of modelling tools to a composite UI shell built on CompositeUI and DevExpress. It
 * registers tool services on the root work item, builds ribbon groups and buttons bound to named
 * commands, and handles those commands by opening dockable views, calling services or opening
 * files. Run drives setup in order: services first, then the ribbon through ExtendMenu and
 * AddRibbonItems; the tool-strip and view steps are empty. Most handlers reuse a view already
 * registered under a fixed name in a SmartParts collection, or create and register one, then show
 * it in the "DockManagerWorkspace" workspace. Event subscriptions keep command statuses in step
 * with selection changes and with whether the engine's summary and error log files exist. They
 * also share a profile-plot data dictionary, through ProfilePlotPresenter, between the
 * project-tree hook and the pre-save refresh.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.Infrastructure.Interface.Enum;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.ProjectNodeData;
using LANNOLOR.Amelia.ProjectNodeData.ProfilePlotCommon;
using LANNOLOR.Amelia.Tools.ProfilePlotUI;
using LANNOLOR.Amelia.Tools.BoundaryNavigator;
using LANNOLOR.Amelia.Tools.CatchmentUI;
using LANNOLOR.Amelia.Tools.BatchManager;
using LANNOLOR.Amelia.Tools.Interface.Services;
using LANNOLOR.Amelia.Tools.ReportingUI;
using LANNOLOR.Amelia.Tools.Services;
using LANNOLOR.Amelia.Tools.SimplificationUI;
using LANNOLOR.Amelia.Tools.SubmodelManagerUI;
using LANNOLOR.Amelia.Tools.SelectionUI;
using LANNOLOR.Amelia.Tools.ImportUI;
using LANNOLOR.Amelia.Tools.InterpolationToolUI;
using LANNOLOR.Amelia.Tools.ConfigTool;
using LANNOLOR.Amelia.Tools.GeneralSQLTool;
using LANNOLOR.Amelia.Tools.StormWater;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.ProjectLoaderPFS.Interface.Service;
using LANNOLOR.Amelia.ProjectNodeData.Interface;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.EventBroker;
using LANNOLOR.Amelia.Tools.BookmarkUI;
using LANNOLOR.Chart.ProfilePlot.Interface;

namespace LANNOLOR.Amelia.Tools
{
    /// <summary>
    /// Controller for this module. To see how this works, look at the code in 
    /// <see cref="ApplicationController"/>
    /// </summary>
    public class ModuleController : WorkItemController
    {
        /// <summary>
        /// Initializes this module. This method is called from the 
        /// <see cref="ApplicationController"/>.
        /// </summary>
        public override void Run()
        {
            // Services are registered first, so command handlers that fetch them with Services.Get
            // find them once any button can be clicked. ExtendMenu then builds every ribbon group
            // and button. ExtendToolStrip and AddViews have empty bodies, so these two calls have
            // no effect.
            AddServices();
            ExtendMenu();
            ExtendToolStrip();

            AddViews();
        }

        /// <summary>
        /// Adds the services.
        /// </summary>
        private void AddServices()
        {
            //add a service
            WorkItem.RootWorkItem.Services.AddNew<BookmarkToolService, IBookmarkToolService>();
            // Each AddNew creates one instance of the first type and registers it on the root work
            // item under the interface type, so child work items, this one included, resolve it
            // through Services.Get. ICatchmentUtils is the service that the catchment and load
            // show handlers further down fetch.
            WorkItem.RootWorkItem.Services.AddNew<CatchmentUtils, ICatchmentUtils>();
            WorkItem.RootWorkItem.Services.AddNew<GeoCode, IGeocoding>();
            WorkItem.RootWorkItem.Services.AddNew<CatchmentSlope, ICatchmentSlope>();

            // None of these five services is fetched in this class; the cross-section handlers
            // below only open forms.
            WorkItem.RootWorkItem.Services.AddNew<AutoLabeling, IAutoLabeling>();
            WorkItem.RootWorkItem.Services.AddNew<AutoConnection, IAutoConnection>();
            WorkItem.RootWorkItem.Services.AddNew<CrsGeneration, ICrsGeneration>();
            WorkItem.RootWorkItem.Services.AddNew<LateralSnap, ILateralSnap>();
            WorkItem.RootWorkItem.Services.AddNew<CatchmentProcessing, ICatchmentProcessing>();
        }

        /// <summary>
        /// Extends the menu.
        /// </summary>
        private void AddToolsMenu()
        {
            //extend tools pad menu
            if (!WorkItem.UIExtensionSites.Contains("ToolsDropDown"))
            {
                // The classic drop-down menu is optional. When the shell has no "ToolsDropDown"
                // site, the method returns before creating any bar item, so it attaches no invoker
                // to any command.
                return;
            }
            // The site is looked up only after the Contains check, so the name is known to be
            // registered. Everything below is added to it or to submenus placed in it.
            UIExtensionSite extensionSite = WorkItem.UIExtensionSites["ToolsDropDown"];
            //Catchment tools
            BarSubItem catchmentItem = new BarSubItem { Caption = Properties.Resources.ToolsCatchmentCaption, Hint = Properties.Resources.ToolsCatchmentHint };
            extensionSite.Add(catchmentItem);
            // The delineation item starts enabled and the others start disabled. Once AddInvoker
            // ties an item to its command, later changes to that command's status, for example
            // from ToolMenuEnabling, drive the item's enabled state, so these initial values hold
            // only until then.
            BarButtonItem barItem = new BarButtonItem { Caption = Properties.Resources.ToolCatchmentDelineationCaption, Hint = Properties.Resources.ToolCatchmentDelineationHint, Enabled = true };
            // AddInvoker hooks the DevExpress ItemClick event to the named command. A click runs
            // the method carrying the matching CommandHandler attribute further down;
            // ToolsCatchmentDelineationCommand, for example, opens the delineation wizard.
            WorkItem.Commands[Commands.ToolsCatchmentDelineationCommand].AddInvoker(barItem, "ItemClick");
            catchmentItem.AddItem(barItem);

            // Overlap and gap do not open a view; their handlers ask the map view accessor to draw
            // directly on the map.
            barItem = new BarButtonItem { Caption = Properties.Resources.ToolCatchmentOverlapCaption, Hint = Properties.Resources.ToolCatchmentOverlapHint, Enabled = false };
            WorkItem.Commands[Commands.ToolCatchmentOverlapCommand].AddInvoker(barItem, "ItemClick");
            catchmentItem.AddItem(barItem);

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolCatchmentGapCaption, Hint = Properties.Resources.ToolCatchmentGapHint, Enabled = false };
            WorkItem.Commands[Commands.ToolCatchmentGapCommand].AddInvoker(barItem, "ItemClick");
            catchmentItem.AddItem(barItem);

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolCatchmentConnectionCaption, Hint = Properties.Resources.ToolCatchmentConnectionHint, Enabled = true };
            WorkItem.Commands[Commands.ToolCatchmentConnectionCommand].AddInvoker(barItem, "ItemClick");
            catchmentItem.AddItem(barItem);
            // A link exists only after the item has been added to a container, and the last link
            // is the one just created by catchmentItem.AddItem. Setting BeginGroup on it draws a
            // separator above the connection entry, which splits the catchment submenu into three
            // sections: delineation, overlap, gap; connection and the two show items; processing
            // and slope.
            barItem.Links[barItem.Links.Count - 1].BeginGroup = true;

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolCatchmentConnectedShowCaption, Hint = Properties.Resources.ToolCatchmentConnectedShowHint, Enabled = false };
            WorkItem.Commands[Commands.ToolCatchmentConnectedShowCommand].AddInvoker(barItem, "ItemClick");
            catchmentItem.AddItem(barItem);

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolCatchmentDisconnectedShowCaption, Hint = Properties.Resources.ToolCatchmentDisconnectedShowHint, Enabled = false };
            WorkItem.Commands[Commands.ToolCatchmentDisconnectedShowCommand].AddInvoker(barItem, "ItemClick");
            catchmentItem.AddItem(barItem);

            // Processing opens the processing wizard and starts the third section, marked by the
            // BeginGroup a few lines down.
            barItem = new BarButtonItem { Caption = Properties.Resources.ToolCatchmentProcessingCaption, Hint = Properties.Resources.ToolCatchmentProcessingHint, Enabled = false };
            WorkItem.Commands[Commands.ToolCatchmentProcessingCommand].AddInvoker(barItem, "ItemClick");
            catchmentItem.AddItem(barItem);
            barItem.Links[barItem.Links.Count - 1].BeginGroup = true;

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolCatchmentSlopeCaption, Hint = Properties.Resources.ToolCatchmentSlopeHint, Enabled = false };
            WorkItem.Commands[Commands.ToolCatchmentSlopeCommand].AddInvoker(barItem, "ItemClick");
            catchmentItem.AddItem(barItem);
            
            //2D tools
            BarSubItem item2d = new BarSubItem { Caption = Properties.Resources.Tool2DOverlandCaption, Hint = Properties.Resources.Tool2DOverlandHint };
            // The 2D submenu is built the same way. It has seven items, and separators before the
            // coupled-cells, DEM-difference and show-JK entries split them into four sections:
            // couple/uncouple, cells/nodes, DEM difference, and the two JK items.
            extensionSite.Add(item2d);
            barItem = new BarButtonItem { Caption = Properties.Resources.Tool2DCoupleCaption, Hint = Properties.Resources.Tool2DCoupleHint, Enabled = false };
            WorkItem.Commands[Commands.Tool2DCoupleCommand].AddInvoker(barItem, "ItemClick");
            item2d.AddItem(barItem);

            barItem = new BarButtonItem { Caption = Properties.Resources.Tool2DUncoupleCaption, Hint = Properties.Resources.Tool2DUncoupleHint, Enabled = false };
            WorkItem.Commands[Commands.Tool2DUncoupleCommand].AddInvoker(barItem, "ItemClick");
            item2d.AddItem(barItem);
            
            barItem = new BarButtonItem { Caption = Properties.Resources.Tool2DCoupledCellsShowCaption, Hint = Properties.Resources.Tool2DCoupledCellsShowHint, Enabled = false };
            WorkItem.Commands[Commands.Tool2DCoupledCellsShowCommand].AddInvoker(barItem, "ItemClick");
            item2d.AddItem(barItem);
            barItem.Links[barItem.Links.Count - 1].BeginGroup = true;

            barItem = new BarButtonItem { Caption = Properties.Resources.Tool2DCoupledNodesShowCaption, Hint = Properties.Resources.Tool2DCoupledNodesShowHint, Enabled = false };
            WorkItem.Commands[Commands.Tool2DCoupledNodesShowCommand].AddInvoker(barItem, "ItemClick");
            item2d.AddItem(barItem);

            barItem = new BarButtonItem { Caption = Properties.Resources.Tool2DShowDemDiffCaption, Hint = Properties.Resources.Tool2DShowDemDiffHint, Enabled = false };
            WorkItem.Commands[Commands.Tool2DShowDemDiffCommand].AddInvoker(barItem, "ItemClick");
            item2d.AddItem(barItem);
            barItem.Links[barItem.Links.Count - 1].BeginGroup = true;

            barItem = new BarButtonItem { Caption = Properties.Resources.Tool2DShowJKCaption, Hint = Properties.Resources.Tool2DShowJKHint, Enabled = false };
            WorkItem.Commands[Commands.Tool2DShowJKCommand].AddInvoker(barItem, "ItemClick");
            item2d.AddItem(barItem);
            barItem.Links[barItem.Links.Count - 1].BeginGroup = true;

            barItem = new BarButtonItem { Caption = Properties.Resources.Tool2DZoomJKCaption, Hint = Properties.Resources.Tool2DZoomJKHint, Enabled = false };
            WorkItem.Commands[Commands.Tool2DZoomJKCommand].AddInvoker(barItem, "ItemClick");
            item2d.AddItem(barItem);

            //Cross section tools
            BarSubItem itemCS = new BarSubItem { Caption = Properties.Resources.ToolCSCaption, Hint = Properties.Resources.ToolCSHint };
            // The cross-section commands are written with the full Commands class path. They
            // resolve to the same constants as the unqualified Commands references elsewhere in
            // this class, so the ribbon buttons made later invoke the same four handlers.
            extensionSite.Add(itemCS);
            barItem = new BarButtonItem { Caption = Properties.Resources.CSToolCrossSectionGenerationCaption, Hint = Properties.Resources.CSToolCrossSectionGenerationHint, Enabled = false };
            WorkItem.Commands[LANNOLOR.Amelia.Tools.Commands.CSToolCrossSectionGeneration].AddInvoker(barItem, "ItemClick");
            itemCS.AddItem(barItem);

            barItem = new BarButtonItem { Caption = Properties.Resources.CSToolLateralSnappingCaption, Hint = Properties.Resources.CSToolLateralSnappingHint, Enabled = false };
            WorkItem.Commands[LANNOLOR.Amelia.Tools.Commands.CSToolLateralSnapping].AddInvoker(barItem, "ItemClick");
            itemCS.AddItem(barItem);

            barItem = new BarButtonItem { Caption = Properties.Resources.CSToolAutoConnectionCaption, Hint = Properties.Resources.CSToolAutoConnectionHint, Enabled = false };
            WorkItem.Commands[LANNOLOR.Amelia.Tools.Commands.CSToolAutoConnection].AddInvoker(barItem, "ItemClick");
            itemCS.AddItem(barItem);

            barItem = new BarButtonItem { Caption = Properties.Resources.CSToolSequentialLabelingCaption, Hint = Properties.Resources.CSToolSequentialLabelingHint, Enabled = false };
            WorkItem.Commands[LANNOLOR.Amelia.Tools.Commands.CSToolSequentialLabeling].AddInvoker(barItem, "ItemClick");
            itemCS.AddItem(barItem);

            //load tools
            BarSubItem itemLoad = new BarSubItem { Caption = Properties.Resources.ToolLoadCaption, Hint = Properties.Resources.ToolLoadHint };
            // The load submenu has two entries, routed to the handlers that call
            // ICatchmentUtils.SelectLoadsConnectInfo with true for connected and false for
            // disconnected loads.
            extensionSite.Add(itemLoad);
            barItem = new BarButtonItem { Caption = Properties.Resources.ToolLoadShowConnectedCaption, Hint = Properties.Resources.ToolLoadShowConnectedHint, Enabled = false };
            WorkItem.Commands[Commands.ToolLoadShowConnectedCommand].AddInvoker(barItem, "ItemClick");
            itemLoad.AddItem(barItem);
            barItem = new BarButtonItem { Caption = Properties.Resources.ToolLoadShowDisconnectedCaption, Hint = Properties.Resources.ToolLoadShowDisconnectedHint, Enabled = false };
            WorkItem.Commands[Commands.ToolLoadShowDisconnectedCommand].AddInvoker(barItem, "ItemClick");
            itemLoad.AddItem(barItem);

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolCityUserCaption, Hint = Properties.Resources.ToolCityUserHint, Enabled = false };
            // From here on, items go straight into the drop-down site rather than into a submenu.
            // Each extensionSite.Add both places the item and creates the link that the following
            // BeginGroup line edits, so any BeginGroup assignment has to come after the Add.
            extensionSite.Add(barItem);
            barItem.Links[barItem.Links.Count - 1].BeginGroup = true;
            WorkItem.Commands[LANNOLOR.Amelia.Tools.Commands.ToolsCityUserToolsCommand].AddInvoker(barItem, "ItemClick");

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolUserDefinedCaption, Hint = Properties.Resources.ToolUserDefinedHint, Enabled = false };
            extensionSite.Add(barItem);
            WorkItem.Commands[LANNOLOR.Amelia.Tools.Commands.ToolUserDefinedCommand].AddInvoker(barItem, "ItemClick");

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolClimateChangeCaption, Hint = Properties.Resources.ToolClimateChangeHint, Enabled = false };
            extensionSite.Add(barItem);
            barItem.Links[barItem.Links.Count - 1].BeginGroup = true;
            WorkItem.Commands[LANNOLOR.Amelia.Tools.Commands.ToolClimateChangeCommand].AddInvoker(barItem, "ItemClick");

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolInterpolationCaption, Hint = Properties.Resources.ToolInterpolationHint, Enabled = false };
            extensionSite.Add(barItem);
            WorkItem.Commands[LANNOLOR.Amelia.Tools.Commands.ToolInterpolationCommand].AddInvoker(barItem, "ItemClick");

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolSQLCommandCaption, Hint = Properties.Resources.ToolSQLCommandHint, Enabled = false };
            extensionSite.Add(barItem);
            WorkItem.Commands[LANNOLOR.Amelia.Tools.Commands.ToolSQLCommandCommand].AddInvoker(barItem, "ItemClick");

            // Simplification starts a new section. It, like the boundary navigator, error log,
            // summary and batch manager items below, carries both a Glyph and a LargeGlyph.
            barItem = new BarButtonItem { Caption = Properties.Resources.ToolSimplificationCaption, Hint = Properties.Resources.ToolSimplificationHint, Enabled = false, Glyph = Properties.Resources.AmeliaSimplify, LargeGlyph = Properties.Resources.AmeliaSimplify };
            extensionSite.Add(barItem);
            barItem.Links[barItem.Links.Count - 1].BeginGroup = true;
            WorkItem.Commands[LANNOLOR.Amelia.Tools.Commands.ToolSimplificationCommand].AddInvoker(barItem, "ItemClick");

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolReportCaption, Hint = Properties.Resources.ToolReportHint, Enabled = false };
            extensionSite.Add(barItem);
            // BeginGroup false is the DevExpress default, so the report item stays in the section
            // started by simplification, with no separator of its own.
            barItem.Links[barItem.Links.Count - 1].BeginGroup = false;
            WorkItem.Commands[LANNOLOR.Amelia.Tools.Commands.ToolReportCommand].AddInvoker(barItem, "ItemClick");

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolBoundaryNaviCaption, Hint = Properties.Resources.ToolBoundaryNaviHint, Enabled = false, Glyph = Properties.Resources.AmeliaBoundaryNavigator, LargeGlyph = Properties.Resources.AmeliaBoundaryNavigator };
            extensionSite.Add(barItem);
            WorkItem.Commands[Commands.ToolBoundaryNaviCommand].AddInvoker(barItem, "ItemClick");

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolErrorLogViewer, Hint = Properties.Resources.ToolErrorLogViewerHint, Enabled = false, Glyph = Properties.Resources.ErrorLogView, LargeGlyph = Properties.Resources.ErrorLogView };
            extensionSite.Add(barItem);
            WorkItem.Commands[Commands.ToolErrorLogCommand].AddInvoker(barItem, "ItemClick");

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolSummaryViewer, Hint = Properties.Resources.ToolSummaryViewerHint, Enabled = false, Glyph = Properties.Resources.SummaryView, LargeGlyph = Properties.Resources.SummaryView };
            extensionSite.Add(barItem);
            WorkItem.Commands[Commands.ToolSummaryCommand].AddInvoker(barItem, "ItemClick");

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolModelConfigurationCaption, Hint = Properties.Resources.ToolModelConfigurationHint, Enabled = false };
            extensionSite.Add(barItem);
            WorkItem.Commands[LANNOLOR.Amelia.Tools.Commands.ToolModelConfigurationCommand].AddInvoker(barItem, "ItemClick");

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolSubmodelManagerCaption, Hint = Properties.Resources.ToolSubmodelManagerHint, Enabled = false };
            extensionSite.Add(barItem);
            WorkItem.Commands[LANNOLOR.Amelia.Tools.Commands.ToolSubmodelManagerCommand].AddInvoker(barItem, "ItemClick");

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolBatchManagerCaption, Hint = Properties.Resources.ToolBatchManagerHint, Enabled = false, Glyph = Properties.Resources.AmeliaBatchJobs, LargeGlyph = Properties.Resources.AmeliaBatchJobs};
            extensionSite.Add(barItem);
            WorkItem.Commands[Commands.ToolBatchManagerCommand].AddInvoker(barItem, "ItemClick");

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolSelectionManagerCaption, Hint = Properties.Resources.ToolSelectionManagerHint, Enabled = false };
            extensionSite.Add(barItem);
            WorkItem.Commands[Commands.ToolSelectManagerCommand].AddInvoker(barItem, "ItemClick");

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolImportCaption, Hint = Properties.Resources.ToolImportHint, Enabled = false };
            extensionSite.Add(barItem);
            WorkItem.Commands[Commands.ToolImportCommand].AddInvoker(barItem, "ItemClick");

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolBookmarkManagerCaption, Hint = Properties.Resources.ToolBookmarkManagerHint, Enabled = false };
            extensionSite.Add(barItem);
            barItem.Links[barItem.Links.Count - 1].BeginGroup = false;
            WorkItem.Commands[Commands.ToolBookmarkCommand].AddInvoker(barItem, "ItemClick");

            barItem = new BarButtonItem { Caption = Properties.Resources.ToolCSEngineConfigurationCaption, Hint = Properties.Resources.ToolCSEngineConfigurationHint, Enabled = false };
            extensionSite.Add(barItem);
            WorkItem.Commands[Commands.ToolCSEngineConfigurationCommand].AddInvoker(barItem, "ItemClick");

            BarSubItem itemTracing = new BarSubItem { Caption = Properties.Resources.ToolTracingCaption, Hint = Properties.Resources.ToolTracingHint };
            extensionSite.Add(itemTracing);

        }

        /// <summary>
        /// Add tool control sites to Ribbon
        /// </summary>
        private void AddRibbonItems()
        {
            //add basic tools group
            var basicToolGroup = new RibbonPageGroup(Properties.Resources.ModuleController_Basic_tools);
            // Nine ribbon groups are created and spread over four pages: "ToolsPage",
            // "CatchmentsLoadsPage", "FloodingCouplingsPage" and "RunPage". These pages must
            // already be registered as extension sites when this runs. Each group is then
            // registered as a site under the name the button code below looks up.
            WorkItem.UIExtensionSites["ToolsPage"].Add(basicToolGroup);
            // The group is registered on the root work item, while this method reads the names
            // back through WorkItem.UIExtensionSites. Renaming a site here therefore means
            // renaming every lookup string further down that uses it.
            WorkItem.RootWorkItem.UIExtensionSites.RegisterSite("BasicToolGroup", basicToolGroup);

            //add catchment tools group
            var catchmentToolGroup = new RibbonPageGroup { Text = Properties.Resources.ModuleController_Catchment };
            WorkItem.UIExtensionSites["CatchmentsLoadsPage"].Add(catchmentToolGroup);
            WorkItem.RootWorkItem.UIExtensionSites.RegisterSite("CatchmentToolGroup", catchmentToolGroup);


            //add 2D tool group
            var tool2DGroup = new RibbonPageGroup { Text = Properties.Resources.ModuleController__1D_2D_coupling };
            WorkItem.UIExtensionSites["FloodingCouplingsPage"].Add(tool2DGroup);
            WorkItem.RootWorkItem.UIExtensionSites.RegisterSite("Coupling1D2DToolGroup", tool2DGroup);

            //add dual drainage tool group
            var drainDualGroup = new RibbonPageGroup { Text = Properties.Resources.ModuleController_Dual_drainage };
            WorkItem.UIExtensionSites["FloodingCouplingsPage"].Add(drainDualGroup);
            WorkItem.RootWorkItem.UIExtensionSites.RegisterSite("DualDrainageGroup", drainDualGroup);

            //add cross section tools group
            var csToolGroup = new RibbonPageGroup { Text = Properties.Resources.ModuleController_CS_toolbox };
            WorkItem.UIExtensionSites["ToolsPage"].Add(csToolGroup);
            WorkItem.RootWorkItem.UIExtensionSites.RegisterSite("CSToolGroup", csToolGroup);

            //add load allocation tools group
            var loadAllocationToolGroup = new RibbonPageGroup { Text = Properties.Resources.ModuleController_Load_allocation };
            WorkItem.UIExtensionSites["CatchmentsLoadsPage"].Add(loadAllocationToolGroup);
            WorkItem.RootWorkItem.UIExtensionSites.RegisterSite("LoadAllocationToolGroup", loadAllocationToolGroup);

            //add old and new boundaries tools group
            var boundaryGroup = new RibbonPageGroup { Text = Properties.Resources.ModuleController_Boundaries };
            // The boundaries and simulation-result groups both go on "RunPage". The boundary
            // navigator, error log and summary buttons are placed into them further down.
            WorkItem.UIExtensionSites["RunPage"].Add(boundaryGroup);
            WorkItem.RootWorkItem.UIExtensionSites.RegisterSite("SimBoundaryGroup", boundaryGroup);


            //add import data tool group
            var importToolGroup = new RibbonPageGroup { Text = Properties.Resources.ModuleController_Import };
            WorkItem.UIExtensionSites["ToolsPage"].Add(importToolGroup);
            WorkItem.RootWorkItem.UIExtensionSites.RegisterSite("ImportToolGroup", importToolGroup);
            
            //add simulation result view tool group
            var simResultGroup = new RibbonPageGroup { Text = Properties.Resources.ModuleController_Simulation_result };
            WorkItem.UIExtensionSites["RunPage"].Add(simResultGroup);
            WorkItem.RootWorkItem.UIExtensionSites.RegisterSite("SimResultViewGroup", simResultGroup);


            //add catchment tools into proper sites
            var extensionSite = WorkItem.UIExtensionSites["CatchmentToolGroup"];

            // A BarShortcut with two key combinations is a chord: Ctrl+T, then Ctrl+D. The other
            // shortcuts set in this method also start with Ctrl+T and differ in the second key.
            var barItem = new BarButtonItem(){ Caption = Properties.Resources.ToolCatchmentDelineationCaption, 
                                               Hint = Properties.Resources.ToolCatchmentDelineationHint, 
                                               Enabled = false, 
                                               ItemShortcut = new BarShortcut(Keys.Control | Keys.T, Keys.Control | Keys.D)
                                             };
            WorkItem.Commands[Commands.ToolsCatchmentDelineationCommand].AddInvoker(barItem, "ItemClick");
            // Status is set after AddInvoker, so the newly attached item is updated to match the
            // command. The Enabled = false in the initializer covers only the moment before this
            // line. Drop-down items from AddToolsMenu, when that menu exists, share these commands
            // and follow the same status.
            WorkItem.Commands[Commands.ToolsCatchmentDelineationCommand].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled;
            extensionSite.Add(barItem);

            barItem = new BarButtonItem
                          {
                              Caption = Properties.Resources.ToolCatchmentOverlapCaption,
                              Hint = Properties.Resources.ToolCatchmentOverlapHint,
                              Enabled = false
                          };
            WorkItem.Commands[Commands.ToolCatchmentOverlapCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolCatchmentOverlapCommand].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled;
            extensionSite.Add(barItem);

            barItem = new BarButtonItem
                          {
                              Caption = Properties.Resources.ToolCatchmentGapCaption,
                              Hint = Properties.Resources.ToolCatchmentGapHint,
                              Enabled = false
                          };
            WorkItem.Commands[Commands.ToolCatchmentGapCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolCatchmentGapCommand].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled;
            extensionSite.Add(barItem);

            barItem = new BarButtonItem
                          {
                              Caption = Properties.Resources.ToolCatchmentConnectionCaption,
                              Hint = Properties.Resources.ToolCatchmentConnectionHint,
                              Enabled = false
                          };
            WorkItem.Commands[Commands.ToolCatchmentConnectionCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolCatchmentConnectionCommand].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled;
            extensionSite.Add(barItem);
            // A separator goes before the connection button, giving the catchment group the same
            // three sections as the catchment submenu.
            barItem.Links[barItem.Links.Count - 1].BeginGroup = true;


            barItem = new BarButtonItem
                          {
                              Caption = Properties.Resources.ToolCatchmentConnectedShowCaption,
                              Hint = Properties.Resources.ToolCatchmentConnectedShowHint,
                              Enabled = false
                          };
            WorkItem.Commands[Commands.ToolCatchmentConnectedShowCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolCatchmentConnectedShowCommand].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled;
            extensionSite.Add(barItem);

            barItem = new BarButtonItem
                          {
                              Caption = Properties.Resources.ToolCatchmentDisconnectedShowCaption,
                              Hint = Properties.Resources.ToolCatchmentDisconnectedShowHint,
                              Enabled = false
                          };
            WorkItem.Commands[Commands.ToolCatchmentDisconnectedShowCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolCatchmentDisconnectedShowCommand].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled;
            extensionSite.Add(barItem);



            barItem = new BarButtonItem
                          {
                              Caption = Properties.Resources.ToolCatchmentProcessingCaption,
                              Hint = Properties.Resources.ToolCatchmentProcessingHint,
                              Enabled = false
                          };
            WorkItem.Commands[Commands.ToolCatchmentProcessingCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolCatchmentProcessingCommand].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled;
            extensionSite.Add(barItem);
            barItem.Links[barItem.Links.Count - 1].BeginGroup = true;

            barItem = new BarButtonItem
                          {
                              Caption = Properties.Resources.ToolCatchmentSlopeCaption,
                              Hint = Properties.Resources.ToolCatchmentSlopeHint,
                              Enabled = false
                          };
            WorkItem.Commands[Commands.ToolCatchmentSlopeCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolCatchmentSlopeCommand].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled;
            extensionSite.Add(barItem);
            //2D coupling tools
            extensionSite = WorkItem.UIExtensionSites["Coupling1D2DToolGroup"];
            // The coupling group holds the same seven 2D commands as the submenu, each enabled
            // through its command status. Separators sit before coupled cells, DEM difference and
            // show JK.
            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.Tool2DCoupleCaption,
                Hint = Properties.Resources.Tool2DCoupleHint,
                Enabled = false
            };
            WorkItem.Commands[Commands.Tool2DCoupleCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.Tool2DCoupleCommand].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled;
            extensionSite.Add(barItem);

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.Tool2DUncoupleCaption,
                Hint = Properties.Resources.Tool2DUncoupleHint,
                Enabled = false
            };
            WorkItem.Commands[Commands.Tool2DUncoupleCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.Tool2DUncoupleCommand].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled;
            extensionSite.Add(barItem);

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.Tool2DCoupledCellsShowCaption,
                Hint = Properties.Resources.Tool2DCoupledCellsShowHint,
                Enabled = false
            };

            WorkItem.Commands[Commands.Tool2DCoupledCellsShowCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.Tool2DCoupledCellsShowCommand].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled;
            extensionSite.Add(barItem);
            barItem.Links[barItem.Links.Count - 1].BeginGroup = true;
            
            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.Tool2DCoupledNodesShowCaption,
                Hint = Properties.Resources.Tool2DCoupledNodesShowHint,
                Enabled = false
            };
            WorkItem.Commands[Commands.Tool2DCoupledNodesShowCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.Tool2DCoupledNodesShowCommand].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled;
            extensionSite.Add(barItem);

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.Tool2DShowDemDiffCaption,
                Hint = Properties.Resources.Tool2DShowDemDiffHint,
                Enabled = false
            };
            WorkItem.Commands[Commands.Tool2DShowDemDiffCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.Tool2DShowDemDiffCommand].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled;
            extensionSite.Add(barItem);
            barItem.Links[barItem.Links.Count - 1].BeginGroup = true;

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.Tool2DShowJKCaption,
                Hint = Properties.Resources.Tool2DShowJKHint,
                Enabled = false
            };
            WorkItem.Commands[Commands.Tool2DShowJKCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.Tool2DShowJKCommand].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled;
            extensionSite.Add(barItem);
            barItem.Links[barItem.Links.Count - 1].BeginGroup = true;

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.Tool2DZoomJKCaption,
                Hint = Properties.Resources.Tool2DZoomJKHint,
                Enabled = false
            };
            WorkItem.Commands[Commands.Tool2DZoomJKCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.Tool2DZoomJKCommand].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled;
            extensionSite.Add(barItem);

            extensionSite = WorkItem.UIExtensionSites["DualDrainageGroup"];
            barItem = new BarButtonItem
                          {
                              Caption = "Cross section generation",
                              Hint = "Cross section generation",
                              Enabled = false, 
                          };
            extensionSite.Add(barItem);

            barItem = new BarButtonItem
                          {
                              Caption = "Lateral snapping",
                              Hint = "Lateral snapping",
                              Enabled = false,
                          };
            extensionSite.Add(barItem);

            barItem = new BarButtonItem
                          {
                              Caption = "Auto connection",
                              Hint = "Auto connection",
                              Enabled = false,
                          };
            extensionSite.Add(barItem);

            //cross section toolbox
            extensionSite = WorkItem.UIExtensionSites["CSToolGroup"];
            // Cross-section toolbox buttons carry a LargeGlyph and a smaller Glyph, so the ribbon
            // can draw them either way. The four commands are the ones the cross-section submenu
            // invokes.
            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.CSToolCrossSectionGenerationCaption,
                Hint = Properties.Resources.CSToolCrossSectionGenerationHint,
                LargeGlyph = Properties.Resources.v_32px,
                Glyph = Properties.Resources.v_16px,
                Enabled = false,
            };
            WorkItem.Commands[Commands.CSToolCrossSectionGeneration].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.CSToolCrossSectionGeneration].Status = CommandStatus.Enabled;
            extensionSite.Add(barItem);

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.CSToolLateralSnappingCaption,
                Hint = Properties.Resources.CSToolLateralSnappingHint,
                LargeGlyph = Properties.Resources.line_chart_32px, 
                Glyph = Properties.Resources.line_chart_16px, 
                Enabled = false,
            };
            WorkItem.Commands[Commands.CSToolLateralSnapping].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.CSToolLateralSnapping].Status = CommandStatus.Enabled;
            extensionSite.Add(barItem);

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.CSToolAutoConnectionCaption,
                Hint = Properties.Resources.CSToolAutoConnectionHint,
                LargeGlyph = Properties.Resources.connected_no_data_32px, 
                Glyph = Properties.Resources.connected_no_data_16px, 
                Enabled = false,
            };
            WorkItem.Commands[Commands.CSToolAutoConnection].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.CSToolAutoConnection].Status = CommandStatus.Enabled;
            extensionSite.Add(barItem);

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.CSToolSequentialLabelingCaption,
                Hint = Properties.Resources.CSToolSequentialLabelingHint,
                LargeGlyph = Properties.Resources.alphabetical_sorting_32px, 
                Glyph = Properties.Resources.alphabetical_sorting_16px, 
                Enabled = false,
            };
            WorkItem.Commands[Commands.CSToolSequentialLabeling].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.CSToolSequentialLabeling].Status = CommandStatus.Enabled;
            extensionSite.Add(barItem);

            //load tools
            extensionSite = WorkItem.UIExtensionSites["LoadAllocationToolGroup"];
            // The load allocation group holds the same two commands as the load submenu, shown
            // without images.
            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.ToolLoadShowConnectedCaption,
                Hint = Properties.Resources.ToolLoadShowConnectedHint,
                Enabled = false,
            };
            WorkItem.Commands[Commands.ToolLoadShowConnectedCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolLoadShowConnectedCommand].Status = CommandStatus.Enabled;
            extensionSite.Add(barItem);

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.ToolLoadShowDisconnectedCaption,
                Hint = Properties.Resources.ToolLoadShowDisconnectedHint,
                Enabled = false,
            };
            WorkItem.Commands[Commands.ToolLoadShowDisconnectedCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolLoadShowDisconnectedCommand].Status = CommandStatus.Enabled;
            extensionSite.Add(barItem);

            //basic tool group
            extensionSite = WorkItem.UIExtensionSites["BasicToolGroup"];
            // From here on, the code mostly adds items by site name through
            // WorkItem.UIExtensionSites[...] rather than through the local extensionSite, and Add
            // comes before AddInvoker. The status is set last in every block, so the attached item
            // ends up matching its command either way.
            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.ToolInterpolationCaption,
                Hint = Properties.Resources.ToolInterpolationHint,
                Glyph = Properties.Resources.heat_map_16px,
                LargeGlyph = Properties.Resources.heat_map_32px,
                Enabled = false,
                ItemShortcut = new BarShortcut(Keys.Control | Keys.T, Keys.Control | Keys.I)
            };
            WorkItem.UIExtensionSites["BasicToolGroup"].Add(barItem);
            WorkItem.Commands[Commands.ToolInterpolationCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolInterpolationCommand].Status = CommandStatus.Enabled;

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.ToolSQLCommandCaption,
                Hint = Properties.Resources.ToolSQLCommandHint,
                Enabled = false,
                ItemShortcut = new BarShortcut(Keys.Control | Keys.T, Keys.Control | Keys.Q),
                LargeGlyph = Properties.Resources.mysql_32px
            };
            // The SQL button has only a LargeGlyph. Its handler refuses to open the tool while
            // more than one scenario exists.
            WorkItem.UIExtensionSites["BasicToolGroup"].Add(barItem);
            WorkItem.Commands[Commands.ToolSQLCommandCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolSQLCommandCommand].Status = CommandStatus.Enabled;

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.ToolBoundaryNaviCaption,
                Hint = Properties.Resources.ToolBoundaryNaviHint,
                Enabled = false,
                ItemShortcut = new BarShortcut(Keys.Control | Keys.T, Keys.Control | Keys.N),
                Glyph = Properties.Resources.AmeliaBoundaryNavigator,
                LargeGlyph = Properties.Resources.AmeliaBoundaryNavigator
            };
            // Although it is built in the basic-tools section, the boundary navigator button is
            // placed in "SimBoundaryGroup" on the run page.
            WorkItem.UIExtensionSites["SimBoundaryGroup"].Add(barItem);
            WorkItem.Commands[Commands.ToolBoundaryNaviCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolBoundaryNaviCommand].Status = CommandStatus.Enabled;

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.ToolErrorLogViewer,
                Hint = Properties.Resources.ToolErrorLogViewerHint,
                Enabled = false,
                Glyph = Properties.Resources.ErrorLogView,
                LargeGlyph = Properties.Resources.ErrorLogView
            };
            // The error log and summary buttons are enabled here like the others.
            // OnUpdateSimSummaryTools and OnMapInitialized later reset their status from whether
            // the files exist.
            WorkItem.UIExtensionSites["SimResultViewGroup"].Add(barItem);
            WorkItem.Commands[Commands.ToolErrorLogCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolErrorLogCommand].Status = CommandStatus.Enabled;

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.ToolSummaryViewer,
                Hint = Properties.Resources.ToolSummaryViewerHint,
                Enabled = false,
                Glyph = Properties.Resources.SummaryView,
                LargeGlyph = Properties.Resources.SummaryView
            };
            WorkItem.UIExtensionSites["SimResultViewGroup"].Add(barItem);
            WorkItem.Commands[Commands.ToolSummaryCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolSummaryCommand].Status = CommandStatus.Enabled;

            barItem = new BarButtonItem
            {
                Caption = "Clone database ...",
                Hint = "Clone database ...",
                LargeGlyph = Properties.Resources.clone_32px,
                Enabled = false,
            };
            // "ManageModelGroup", "ModelReportGroup", "RunSimulationGroup",
            // "AdvancedSelectionGroup" and "MapNavigateGroup" are not created in this method. They
            // have to be registered as sites by the time ExtendMenu runs.
            WorkItem.UIExtensionSites["ManageModelGroup"].Add(barItem);
            WorkItem.Commands[Commands.ToolCloneDatabaseCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolCloneDatabaseCommand].Status = CommandStatus.Enabled;

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.ToolSubmodelManagerCaption,
                Hint = Properties.Resources.ToolSubmodelManagerHint,
                LargeGlyph = Properties.Resources.flow_chart_32px, 
                Glyph = Properties.Resources.flow_chart_16px,
                Enabled = false,
            };
            WorkItem.UIExtensionSites["ManageModelGroup"].Add(barItem);
            WorkItem.Commands[Commands.ToolSubmodelManagerCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolSubmodelManagerCommand].Status = CommandStatus.Enabled;

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.ToolSimplificationCaption,
                Hint = Properties.Resources.ToolSimplificationHint,
                Enabled = false,
                ItemShortcut = new BarShortcut(Keys.Control | Keys.T, Keys.Control | Keys.S),
                Glyph = Properties.Resources.AmeliaSimplify,
                LargeGlyph = Properties.Resources.AmeliaSimplify
            };
            WorkItem.UIExtensionSites["ManageModelGroup"].Add(barItem);
            // A separator inside the manage-model group sets simplification apart from the clone
            // and submodel buttons added before it.
            barItem.Links[barItem.Links.Count - 1].BeginGroup = true;
            WorkItem.Commands[Commands.ToolSimplificationCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolSimplificationCommand].Status = CommandStatus.Enabled;

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.ToolReportCaption,
                Hint = Properties.Resources.ToolReportHint,
                Glyph = Properties.Resources.AmeliaReport,
                LargeGlyph = Properties.Resources.AmeliaReport,
                Enabled = false,
                ItemShortcut = new BarShortcut(Keys.Control | Keys.T, Keys.Control | Keys.R)
            };
            // The report button goes into the model report group, with shortcut Ctrl+T, Ctrl+R.
            WorkItem.UIExtensionSites["ModelReportGroup"].Add(barItem);
            WorkItem.Commands[Commands.ToolReportCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolReportCommand].Status = CommandStatus.Enabled;



            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.ToolBatchManagerCaption, Hint = Properties.Resources.ToolBatchManagerHint, Enabled = false, Glyph = Properties.Resources.AmeliaBatchJobs, LargeGlyph = Properties.Resources.AmeliaBatchJobs,
                ItemShortcut = new BarShortcut(Keys.Control | Keys.T, Keys.Control | Keys.B)
            };
            // The batch manager goes into the run-simulation group. The CS engine configuration
            // button joins it further down.
            WorkItem.UIExtensionSites["RunSimulationGroup"].Add(barItem);
            WorkItem.Commands[Commands.ToolBatchManagerCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolBatchManagerCommand].Status =CommandStatus.Enabled;

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.ToolSelectionManagerCaption,
                Hint = Properties.Resources.ToolSelectionManagerHint,
                LargeGlyph = Properties.Resources.selection_list,
                Enabled = false,
                ItemShortcut = new BarShortcut(Keys.Control | Keys.T, Keys.Control | Keys.S)
            };
            WorkItem.UIExtensionSites["AdvancedSelectionGroup"].Add(barItem);
            // The selection manager's link starts a new group, which separates it from whatever
            // precedes it in the advanced-selection group.
            barItem.Links[barItem.Links.Count-1].BeginGroup = true;
            WorkItem.Commands[Commands.ToolSelectManagerCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolSelectManagerCommand].Status = CommandStatus.Enabled;

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.ToolImportCaption,
                Hint = Properties.Resources.ToolImportHint,
                LargeGlyph = Properties.Resources.Import_32,
                Enabled = false,
                ItemShortcut = new BarShortcut(Keys.Control | Keys.T, Keys.Control | Keys.P)
            };
            // Both import buttons use the same large image and go into the import group created
            // above. They open separate views, "ImportView" and "AdvanceImportView".
            WorkItem.UIExtensionSites["ImportToolGroup"].Add(barItem);
            WorkItem.Commands[Commands.ToolImportCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolImportCommand].Status = CommandStatus.Enabled;

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.ToolImportAdvancedCaption,
                Hint = Properties.Resources.ToolImportAdvancedHint,
                LargeGlyph = Properties.Resources.Import_32,
                Enabled = false,
                ItemShortcut = new BarShortcut(Keys.Control | Keys.T, Keys.Control | Keys.A)
            };
            WorkItem.UIExtensionSites["ImportToolGroup"].Add(barItem);
            WorkItem.Commands[Commands.ToolImportAdvancedCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolImportAdvancedCommand].Status = CommandStatus.Enabled;

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.ToolBookmarkManagerCaption, 
                Hint = Properties.Resources.ToolBookmarkManagerHint, 
                LargeGlyph=Properties.Resources.bookmark, Enabled = false,
                ItemShortcut = new BarShortcut(Keys.Control | Keys.T, Keys.Control | Keys.M)
            };
            // The bookmark manager is placed among the map navigation tools, behind a separator.
            WorkItem.UIExtensionSites["MapNavigateGroup"].Add(barItem);
            barItem.Links[barItem.Links.Count - 1].BeginGroup = true;
            WorkItem.Commands[Commands.ToolBookmarkCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolBookmarkCommand].Status = CommandStatus.Enabled;

            barItem = new BarButtonItem
            {
                Caption = Properties.Resources.ToolCSEngineConfigurationCaption,
                Hint = Properties.Resources.ToolCSEngineConfigurationHint,
                LargeGlyph=Properties.Resources.data_configuration,
                Enabled = false,
                ItemShortcut = new BarShortcut(Keys.Control | Keys.T, Keys.Control | Keys.C)
            };
            // The CS engine configuration opens the "ConfigManager" view.
            WorkItem.UIExtensionSites["RunSimulationGroup"].Add(barItem);
            WorkItem.Commands[Commands.ToolCSEngineConfigurationCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolCSEngineConfigurationCommand].Status = CommandStatus.Enabled;

            barItem = new BarButtonItem
            {
                Caption = "Profile Plot",
                Hint = "Profile Plot",
                LargeGlyph = Properties.Resources.area_chart_32px_3,
                Glyph = Properties.Resources.area_chart_16px_1,
                Enabled = false
            };
            // The profile plot handler registers its form as "ProfilePlot".
            // OnBeforeProjectFileSave looks up that same name to decide whether plot settings need
            // refreshing.
            WorkItem.UIExtensionSites["BasicToolGroup"].Add(barItem);
            WorkItem.Commands[Commands.ToolProfilePlotCommand].AddInvoker(barItem, "ItemClick");
            WorkItem.Commands[Commands.ToolProfilePlotCommand].Status = CommandStatus.Enabled;
        }

        /// <summary>
        /// Extends the menu.
        /// </summary>
        private void ExtendMenu()
        {
            // Builds the ribbon groups and buttons; all of the ribbon's command wiring happens
            // inside AddRibbonItems.
            AddRibbonItems();
        }
        /// <summary>
        /// Extends the tool strip.
        /// </summary>
        private void ExtendToolStrip()
        {
        }

        /// <summary>
        /// Adds the views.
        /// </summary>
        private void AddViews()
        {
        }


        /// <summary>
        /// When a new Module is created a module node is created in the project view root. This is the possibility for the new module to add subnodes to this node and 
        /// to hook into open/Save events.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        [EventSubscription(EventTopicNames.HookModuleToProjectRoot, ThreadOption.UserInterface)]
        public void HookModuleToProjectRoot(object sender, HookModuleEventArgs arg)
        {
            // Runs on the UI thread when the module's project root node is created. A fresh
            // ProfilePlotRootData is stored in ProfilePlotPresenter.ProfilePlotRootData by the
            // assignment inside the initializer and is also put in the dictionary under
            // "ProfilePlot". The dictionary therefore starts with exactly one entry, and both
            // references point to the same root object.
            var customPlotInfoData = new Dictionary<string, IProjectData>
                {
                    {"ProfilePlot", ProfilePlotPresenter.ProfilePlotRootData = new ProfilePlotRootData()}
                };
            // Publishing the dictionary through ProfilePlotPresenter is what lets
            // OnBeforeProjectFileSave refill this same dictionary object before a save.
            ProfilePlotPresenter.ProfilePlotInfoData = customPlotInfoData;

            // Attaches the module root node for the main project file with the Input model type,
            // passing the profile-plot dictionary as its data.
            arg.RootBackNode.AttachModuleRootNode(ProjectFileReaderEnum.MainProj, ModuleRootNodeModelType.Input, ProfilePlotPresenter.ProfilePlotInfoData);
        }
        /// <summary>
        /// This method asks the module if it has anything to save now which we will allow it to. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        [EventSubscription(EventTopicNames.BeforeProjectFileSave, ThreadOption.UserInterface)]
        public void OnBeforeProjectFileSave(object sender, EventArgs<string> arg)
        {
            // The as cast yields null if no smart part named "ProfilePlot" exists or if it is not
            // a ProfilePlotForm. In that case the dictionary keeps the contents it already has.
            var profilePlotForm = WorkItem.SmartParts.Get("ProfilePlot") as ProfilePlotForm;
            if (profilePlotForm != null)
            {
                // The dictionary is cleared and refilled in place rather than replaced, so the
                // object passed to AttachModuleRootNode at hook time is the one that receives the
                // current entries.
                ProfilePlotPresenter.ProfilePlotInfoData.Clear();
                ProfilePlotPresenter.ProfilePlotInfoData.Add("ProfilePlot",
                                                         ProfilePlotPresenter.ProfilePlotRootData);
                // The open form's appearance is converted through
                // ProfilePlotPresenterEx.AsProfilePlotData and stored as the single subnode under
                // "ProfilePlot_1".
                ProfilePlotPresenter.ProfilePlotInfoData.Add("ProfilePlot_1",
                                                         ProfilePlotPresenterEx.AsProfilePlotData(
                                                             profilePlotForm.ProfilePlotAppearance));
                // SubnodeCount excludes the root entry. After the two Add calls Count is 2, so
                // SubnodeCount becomes 2 - 1 = 1.
                ProfilePlotPresenter.ProfilePlotRootData.SubnodeCount = ProfilePlotPresenter.ProfilePlotInfoData.Count - 1;
            }

        }


        /// <summary>
        /// Keeps the commands up to date when new valid/invalid targets are selected.
        /// </summary>
        [EventSubscription(EventTopicNames.UpdateMenuTools, ThreadOption.UserInterface)]
        public void ToolMenuEnabling(object sender, EventArgs<CommandStatus> e)
        {
            // Every command in this work item's collection gets the status the event carries, so
            // one selection change can enable or disable all tools at once. This includes the
            // summary and error log commands, whose file-based status is recomputed only by the
            // two handlers below.
            foreach (var item in WorkItem.Commands)
            {
                // Exit and About keep their status whatever the event carries, so this handler
                // never greys them out.
                if (item.Key == CommandNames.ExitCommand || item.Key == CommandNames.HelpAboutCommand)
                    continue;

                item.Value.Status = e.Data;
            }
        }

        /// <summary>
        /// on the event EventTopicNames.UpdateSimSummaryTools the summary and error log commands will be updated.
        /// </summary>
        [EventSubscription(EventTopicNames.UpdateSimSummaryTools, ThreadOption.UserInterface)]
        public void OnUpdateSimSummaryTools(object sender, EventArgs e)
        {
            // Both statuses come from the helpers below: a button is enabled exactly when its
            // file exists.
            WorkItem.Commands[Commands.ToolSummaryCommand].Status = GetSummaryEnabled();
            // The check runs once per event. A file created or removed afterwards is not reflected
            // until the next UpdateSimSummaryTools or qualifying MapInitialized event, although
            // the click handlers check again before opening.
            WorkItem.Commands[Commands.ToolErrorLogCommand].Status = GetErrorLogEnabled();
        }
        /// <summary>
        /// Refreshes the same two statuses when the map is initialized, but only when the event's
        /// reason is InvokeReason.None. Any other reason leaves both commands as they are.
        /// </summary>
        [EventSubscription(EventTopicNames.MapInitialized, ThreadOption.UserInterface)]
        public void OnMapInitialized(object sender, EventArgs<InvokeReason> e)
        {
            if (e.Data == InvokeReason.None)
            {
                WorkItem.Commands[Commands.ToolSummaryCommand].Status = GetSummaryEnabled();
                WorkItem.Commands[Commands.ToolErrorLogCommand].Status = GetErrorLogEnabled();
            }
        }


        /// <summary>
        /// check whether error log view is enabled
        /// </summary>
        /// <returns></returns>
        private CommandStatus GetErrorLogEnabled()
        {
            // Existence is tested on the resolved name, which falls back to the project's
            // _ErrorLog.html when the engine-specific file is missing. The button is therefore
            // enabled when either file exists.
            return File.Exists(GetErrorLogFileName()) ? CommandStatus.Enabled : CommandStatus.Disabled;
        }
        /// <summary>
        /// check whether summary view is enabled
        /// </summary>
        /// <returns></returns>
        private CommandStatus GetSummaryEnabled()
        {
            // Same rule as the error log: enabled when either the engine's summary file or the
            // project's _Summary.html exists.
            return File.Exists(GetSummaryFileName()) ? CommandStatus.Enabled : CommandStatus.Disabled;
        }



        #region Ribbone Button Group

        /// <summary>
        /// Most handlers in this region follow one pattern: look up a view by a fixed name, create
        /// and register it under that name only when the lookup gives null, then show it in
        /// "DockManagerWorkspace". Repeated clicks therefore reshow one instance instead of
        /// stacking new ones.
        /// </summary>
        [CommandHandler(Commands.ToolBoundaryNaviCommand)]
        public void toolBoundaryNavi_ItemClick(object sender, EventArgs e)
        {
            // Get returns null for an unregistered name, so the ?? branch creates the navigator
            // view only on first use.
            object view = WorkItem.SmartParts.Get("BoundaryNavigatorView") ??
                 WorkItem.SmartParts.AddNew<BoundaryNavigatorView>("BoundaryNavigatorView");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }

        [CommandHandler(Commands.ToolErrorLogCommand)]
        public void toolErrorLog_ItemClick(object sender, EventArgs e)
        {
            // The name is resolved again at click time rather than taken from the status check, so
            // a changed engine mode or a file written since then is picked up.
            string fileName = GetErrorLogFileName();

            // OpenFile opens it with the program associated with its extension, which for .html
            // is the default browser.
            if (File.Exists(fileName))
                ToolCommon.ToolUtil.OpenFile(fileName);
            else
                MessageBox.Show("Error log file doesn't exist");
        }

        /// <summary>
        /// The error log file of the engine mode, else the project's _ErrorLog.html.
        /// </summary>
        private string GetErrorLogFileName()
        {
            // Both services are fetched on every call. The configuration table's RunEngineMode
            // decides which project table supplies the engine-specific file name.
            IDataTableContainer data = WorkItem.Services.Get<IDataTableContainer>();
            IProjectFileOperations pFO = WorkItem.Services.Get<IProjectFileOperations>();

            IMConfigurationTable configTable = (IMConfigurationTable)data.GetCSTable("m_Configuration");
            // GetInt returns int?, so a null result falls to the default branch of the switch
            // below.
            int? engineMode = configTable.GetInt("RunEngineMode", "valueint");
            string fileName = null;
            // Engine modes 1 and 3 read from the msm_HDProject table and mode 2 from
            // msm_RRProject. Null or any other value leaves fileName null, which forces the
            // fallback.
            switch (engineMode)
            {
                case 1:
                case 3:
                    {
                        var msmHDProjectTable = (IMSMHDProjectTable)data.GetCSTable("msm_HDProject");
                        // The project file's directory is passed in, and the table builds the log
                        // path from it.
                        fileName = msmHDProjectTable.GetErrorLogFileName(Path.GetDirectoryName(pFO.ProjectFilePath));
                    }
                    break;
                case 2:
                    {
                        var msmRRProjectTable = (IMSMRRProjectTable)data.GetCSTable("msm_RRProject");
                        fileName = msmRRProjectTable.GetErrorLogFileName(Path.GetDirectoryName(pFO.ProjectFilePath));
                    }
                    break;
                default:
                    break;
            }

            // The fallback applies both when no engine-specific name was produced and when that
            // file does not exist. Example: ProjectFilePath C:\data\Town.proj gives directory
            // C:\data and base name Town, so the result is C:\data\Town_ErrorLog.html.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                // Path.GetDirectoryName returns the directory without a trailing separator, which
                // is why a literal backslash is placed between it and the file name.
                fileName = Path.GetDirectoryName(pFO.ProjectFilePath) + "\\" + Path.GetFileNameWithoutExtension(pFO.ProjectFilePath) + "_ErrorLog.html";
            }
            return fileName;
        }

        /// <summary>
        /// Works like the error log handler: resolve the summary name now, open it with its
        /// associated program if it exists, otherwise tell the user.
        /// </summary>
        [CommandHandler(Commands.ToolSummaryCommand)]
        public void toolSummary_ItemClick(object sender, EventArgs e)
        {
            string fileName = GetSummaryFileName();

            if (File.Exists(fileName))
                ToolCommon.ToolUtil.OpenFile(fileName);
            else
                MessageBox.Show("Summary file doesn't exist");
        }

        /// <summary>
        /// The summary file of the engine mode, else the project's _Summary.html.
        /// </summary>
        private string GetSummaryFileName()
        {
            // Mirrors GetErrorLogFileName step for step, calling GetSummaryFileName on the same
            // project tables. The two differ only in the table method and the fallback suffix.
            IDataTableContainer data = WorkItem.Services.Get<IDataTableContainer>();
            IProjectFileOperations pFO = WorkItem.Services.Get<IProjectFileOperations>();

            IMConfigurationTable configTable = (IMConfigurationTable)data.GetCSTable("m_Configuration");
            int? engineMode = configTable.GetInt("RunEngineMode", "valueint");
            string fileName = null;
            switch (engineMode)
            {
                case 1:
                case 3:
                    {
                        var msmHDProjectTable = (IMSMHDProjectTable)data.GetCSTable("msm_HDProject");
                        fileName = msmHDProjectTable.GetSummaryFileName(Path.GetDirectoryName(pFO.ProjectFilePath));
                    }
                    break;
                case 2:
                    {
                        var msmRRProjectTable = (IMSMRRProjectTable)data.GetCSTable("msm_RRProject");
                        fileName = msmRRProjectTable.GetSummaryFileName(Path.GetDirectoryName(pFO.ProjectFilePath));
                    }
                    break;
                default:
                    break;
            }

            // Example: for C:\data\Town.proj with engine mode 2 and no RR summary file on disk,
            // the result is C:\data\Town_Summary.html.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                fileName = Path.GetDirectoryName(pFO.ProjectFilePath) + "\\" + Path.GetFileNameWithoutExtension(pFO.ProjectFilePath) + "_Summary.html";
            }
            return fileName;
        }

        [CommandHandler(Commands.ToolSimplificationCommand)]
        public void toolSimplification_ItemClick(object sender, EventArgs e)
        {
            // The simplification wizard is registered as "SimplificationView", the same name
            // CreateViewFromName uses for it.
            object view = WorkItem.SmartParts.Get("SimplificationView") ?? WorkItem.SmartParts.AddNew<SimplificationWzForm>("SimplificationView");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }

        [CommandHandler(Commands.ToolReportCommand)]
        public void toolReport_ItemClick(object sender, EventArgs e)
        {
            // The report form is looked up in and registered with the root work item's SmartParts,
            // yet shown in this work item's dock workspace. A "ReportView" already registered on
            // the root would be reused.
            object view = WorkItem.RootWorkItem.SmartParts.Get("ReportView") ?? WorkItem.RootWorkItem.SmartParts.AddNew<ReportForm>("ReportView");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }

        [CommandHandler(Commands.ToolBatchManagerCommand)]
        public void toolBatchManager_ItemClick(object sender, EventArgs e)
        {
            // The batch manager form is kept under "BatchManager" and is reachable by the chord
            // Ctrl+T, Ctrl+B.
            object view = WorkItem.SmartParts.Get("BatchManager") ?? WorkItem.SmartParts.AddNew<BatchManagerForm>("BatchManager");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }

        [CommandHandler(Commands.ToolsCatchmentDelineationCommand)]
        public void toolCatchmentForm_ItemClick(object sender, EventArgs e)
        {
            // The delineation wizard is registered as "CatchmentDelineation". Its command is
            // enabled from the catchment ribbon group.
            object view = WorkItem.SmartParts.Get("CatchmentDelineation") ?? WorkItem.SmartParts.AddNew<DelineationWizard>("CatchmentDelineation");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }

        [CommandHandler(Commands.ToolInterpolationCommand)]
        public void toolInterpolationForm_ItemClick(object sender, EventArgs e)
        {
            // The interpolation form is registered as "InterpolationView" and is reached by
            // Ctrl+T, Ctrl+I.
            object view = WorkItem.SmartParts.Get("InterpolationView") ?? WorkItem.SmartParts.AddNew<InterpolationForm>("InterpolationView");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }

        [CommandHandler(Commands.ToolCatchmentConnectionCommand)]
        public void toolCatchmentConnectionForm_ItemClick(object sender, EventArgs e)
        {
            object view = WorkItem.SmartParts.Get("CatchmentConnectionView") ?? WorkItem.SmartParts.AddNew<ConnectionWizard>("CatchmentConnectionView");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }

        [CommandHandler(Commands.ToolCatchmentGapCommand)]
        public void toolCatchmentGap_ItemClick(object sender, EventArgs e)
        {
            // Gap and overlap do not open a view; they ask the map view accessor service to draw
            // catchment gaps or overlaps on the map.
            IMapViewAccessor mapViewAccessor = WorkItem.Services.Get<IMapViewAccessor>();
            mapViewAccessor.DrawCatchmentGaps();
        }

        [CommandHandler(Commands.ToolCatchmentOverlapCommand)]
        public void toolCatchmentOverlap_ItemClick(object sender, EventArgs e)
        {
            IMapViewAccessor mapViewAccessor = WorkItem.Services.Get<IMapViewAccessor>();
            mapViewAccessor.DrawCatchmentOverlaps();
        }

        [CommandHandler(Commands.ToolCatchmentConnectedShowCommand)]
        public void toolCatchmentConnectedShow_ItemClick(object sender, EventArgs e)
        {
            ICatchmentUtils catchmentUtils = WorkItem.Services.Get<ICatchmentUtils>();
            // The boolean picks the set: true for connected catchments, false for disconnected
            // ones. It is passed, together with this work item, to the ICatchmentUtils service
            // registered in AddServices.
            catchmentUtils.SelectCatchmentsConnectInfo(WorkItem, true);
        }

        [CommandHandler(Commands.ToolCatchmentDisconnectedShowCommand)]
        public void toolCatchmentDisconnectedShow_ItemClick(object sender, EventArgs e)
        {
            ICatchmentUtils catchmentUtils = WorkItem.Services.Get<ICatchmentUtils>();
            catchmentUtils.SelectCatchmentsConnectInfo(WorkItem, false);
        }

        [CommandHandler(Commands.ToolLoadShowConnectedCommand)]
        public void toolLoadConnectedShow_ItemClick(object sender, EventArgs e)
        {
            ICatchmentUtils catchmentUtils = WorkItem.Services.Get<ICatchmentUtils>();
            // Loads work the same way through SelectLoadsConnectInfo, with true for connected and
            // false for disconnected loads.
            catchmentUtils.SelectLoadsConnectInfo(WorkItem, true);
        }

        [CommandHandler(Commands.ToolLoadShowDisconnectedCommand)]
        public void toolLoadDisconnectedShow_ItemClick(object sender, EventArgs e)
        {
            ICatchmentUtils catchmentUtils = WorkItem.Services.Get<ICatchmentUtils>();
            catchmentUtils.SelectLoadsConnectInfo(WorkItem, false);
        }

        [CommandHandler(Commands.ToolCatchmentProcessingCommand)]
        public void toolCatchmentProcessing_ItemClick(object sender, EventArgs e)
        {
            // The processing wizard is kept under "CatchmentProcessingView".
            object view = WorkItem.SmartParts.Get("CatchmentProcessingView") ??
                          WorkItem.SmartParts.AddNew<ProcessingWizard>("CatchmentProcessingView");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }

        [CommandHandler(Commands.ToolCatchmentSlopeCommand)]
        public void toolCatchmentSlope_ItemClick(object sender, EventArgs e)
        {
            // The slope command opens SlopeAndLengthForm, registered as "ToolCatchmentSlope".
            object view = WorkItem.SmartParts.Get("ToolCatchmentSlope") ??
                          WorkItem.SmartParts.AddNew<SlopeAndLengthForm>("ToolCatchmentSlope");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }


        /// <summary>
        /// selection manager view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [CommandHandler(Commands.ToolSelectManagerCommand)]
        public void toolSelectManager_ItemClick(object sender, EventArgs e)
        {
            // The selection manager form is registered as "SelectionManager" in this work item's
            // SmartParts.
            object view = WorkItem.SmartParts.Get("SelectionManager") ?? WorkItem.SmartParts.AddNew<SelectionForm>("SelectionManager");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }
        [CommandHandler(Commands.ToolImportCommand)]
        public void toolImport_ItemClick(object sender, EventArgs e)
        {
            // Simple and advanced import are registered under different names, so both views can
            // exist at the same time.
            object view = WorkItem.SmartParts.Get("ImportView") ?? WorkItem.SmartParts.AddNew<SimpleImportForm>("ImportView");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }

        [CommandHandler(Commands.ToolImportAdvancedCommand)]
        public void toolImportAdv_ItemClick(object sender, EventArgs e)
        {
            object view = WorkItem.SmartParts.Get("AdvanceImportView") ?? WorkItem.SmartParts.AddNew<AdvanceImportForm>("AdvanceImportView");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }

        [CommandHandler(Commands.ToolBookmarkCommand)]
        public void toolBookmark_ItemClick(object sender, EventArgs e)
        {
            // Like the report view, the bookmark form is looked up in and registered with the root
            // work item's SmartParts.
            object view = WorkItem.RootWorkItem.SmartParts.Get("BookmarkView") ?? WorkItem.RootWorkItem.SmartParts.AddNew<BookmarkForm>("BookmarkView");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }

        [CommandHandler(Commands.ToolCSEngineConfigurationCommand)]
        public void toolConfiguration_ItemClick(object sender, EventArgs e)
        {
            object view = WorkItem.SmartParts.Get("ConfigManager") ?? WorkItem.SmartParts.AddNew<ConfigForm>("ConfigManager");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }

        [CommandHandler(Commands.ToolProfilePlotCommand)]
        public void toolProfilePlot_ItemClick(object sender, EventArgs e)
        {
            // The "ProfilePlot" name is shared with OnBeforeProjectFileSave. If it changes here,
            // that save hook stops finding the form and the plot settings are not refreshed before
            // saving.
            object view = WorkItem.SmartParts.Get("ProfilePlot") ?? WorkItem.SmartParts.AddNew<ProfilePlotForm>("ProfilePlot");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }
        #endregion
        #region Ribbone Manage Model Group
        [CommandHandler(Commands.ToolCloneDatabaseCommand)]
        public void toolCloneDatabase_ItemClick(object sender, EventArgs e)
        {
            // Clone database opens as a modal dialog with a fresh presenter bound to this work
            // item. The form is not registered as a smart part, so each click builds a new one,
            // and the call blocks until the dialog closes.
            var cloneDatabaseForm = new CloneDatabaseForm {Presenter = new CloneDatabasePresenter {WorkItem = WorkItem}};
            cloneDatabaseForm.ShowDialog();
        }

        [CommandHandler(Commands.ToolSubmodelManagerCommand)]
        public void toolSubmodelManager_ItemClick(object sender, EventArgs e)
        {
            // The submodel manager form is registered as "SubmodelManager".
            object view = WorkItem.SmartParts.Get("SubmodelManager") ?? WorkItem.SmartParts.AddNew<SubmodelManagerForm>("SubmodelManager");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }
        #endregion

        [CommandHandler(Commands.ToolSQLCommandCommand)]
        public void toolSQLCommand_ItemClick(object sender, EventArgs e)
        {
            // The SQL tool opens only while the data source lists at most one scenario. With more,
            // the user gets a message and no view is created or shown.
            if (WorkItem.Services.Get<IDataTableContainer>().DataSource.ScenarioManager.GetScenarios().Count > 1)
            {
                MessageBox.Show("SQL tool is only funtional when no child scenarios exist.");
                return;
            }
            object view = WorkItem.SmartParts.Get("GeneralSQLCommand") ?? WorkItem.SmartParts.AddNew<GeneralSQLForm>("GeneralSQLCommand");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }

        #region CrossSections Tools
        /// <summary>
        /// Call from map view context menu of selection manager
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [CommandHandler(LANNOLOR.Amelia.Tools.Commands.CSToolAutoConnection)]
        public void toolAutoConnection_ItemClick(object sender, EventArgs e)
        {
            object view = WorkItem.SmartParts.Get("AutoConnection") ?? WorkItem.SmartParts.AddNew<AutoConnectionForm>("AutoConnection");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }

        [CommandHandler(LANNOLOR.Amelia.Tools.Commands.CSToolCrossSectionGeneration)]
        public void toolCrossSectionGeneration_ItemClick(object sender, EventArgs e)
        {
            // Each of the four cross-section tools registers its own form under a fixed name and
            // reuses an open instance the same way as the views above.
            object view = WorkItem.SmartParts.Get("CrossSectionGeneration") ?? WorkItem.SmartParts.AddNew<CrsGenerationForm>("CrossSectionGeneration");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }

        [CommandHandler(LANNOLOR.Amelia.Tools.Commands.CSToolLateralSnapping)]
        public void toolLateralSnapping_ItemClick(object sender, EventArgs e)
        {
            object view = WorkItem.SmartParts.Get("LateralSnapping") ?? WorkItem.SmartParts.AddNew<LateralSnappingForm>("LateralSnapping");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }

        [CommandHandler(LANNOLOR.Amelia.Tools.Commands.CSToolSequentialLabeling)]
        public void toolSequentialLabeling_ItemClick(object sender, EventArgs e)
        {
            object view = WorkItem.SmartParts.Get("SequentialLabeling") ?? WorkItem.SmartParts.AddNew<AutoLabelingForm>("SequentialLabeling");
            WorkItem.Workspaces["DockManagerWorkspace"].Show(view);
        }
        #endregion

        /// <summary>
        /// Reverse lookup of a view's registration name. It scans this work item's SmartParts for
        /// an entry whose value is the given object and, if none matches, the root work item's, so
        /// views registered on the root, such as "ReportView" and "BookmarkView", are found too.
        /// </summary>
        private string _GetSmartObjectViewName(object smartPart)
        {
            // item.Value == smartPart compares object references, since both sides are typed
            // object. A different instance of the same form type does not match, and
            // FirstOrDefault yields null when nothing matches.
            var viewName = WorkItem.SmartParts.Where(item => item.Value == smartPart).Select(item => item.Key).FirstOrDefault();
            if (string.IsNullOrEmpty(viewName))
            {
                viewName = WorkItem.RootWorkItem.SmartParts.Where(item => item.Value == smartPart).Select(item => item.Key).FirstOrDefault();
            }
            // Returns null when neither collection holds the object. An empty key from the first
            // search also triggers the root search.
            return viewName;
        }

        /// <summary>
        /// Maps a registration name to its form type, then creates and registers the form under
        /// that name without first checking whether one already exists.
        /// </summary>
        private object CreateViewFromName(string viewname)
        {
            object view;
            switch (viewname)
            {
                case "BoundaryNavigatorView":
                    view = WorkItem.SmartParts.AddNew<BoundaryNavigatorView>("BoundaryNavigatorView");
                    break;
                case "SimplificationView":
                    view = WorkItem.SmartParts.AddNew<SimplificationWzForm>("SimplificationView");
                    break;
                case "ReportView":
                    view = WorkItem.SmartParts.AddNew<ReportForm>("ReportView");
                    break;
                case "BatchManager":
                    view = WorkItem.SmartParts.AddNew<BatchManagerForm>("BatchManager");
                    break;
                case "CatchmentDelineation":
                    view = WorkItem.SmartParts.AddNew<DelineationWizard>("CatchmentDelineation");
                    break;
                case "InterpolationView":
                    view = WorkItem.SmartParts.AddNew<InterpolationForm>("InterpolationView");
                    break;
                case "CatchmentConnectionView":
                    view = WorkItem.SmartParts.AddNew<ConnectionWizard>("CatchmentConnectionView");
                    break;
                case "SelectionManager":
                    view = WorkItem.SmartParts.AddNew<SelectionForm>("SelectionManager");
                    break;
                case "ImportView":
                    view = WorkItem.SmartParts.AddNew<SimpleImportForm>("ImportView");
                    break;
                case "BookmarkView":
                    // "BookmarkView" is registered with the root work item's SmartParts, as in its
                    // click handler.
                    view = WorkItem.RootWorkItem.SmartParts.AddNew<BookmarkForm>("BookmarkView");
                    break;
                case "ConfigManager":
                    view = WorkItem.SmartParts.AddNew<ConfigForm>("ConfigManager");
                    break;
                // Any unlisted name, null included, returns null and logs a warning naming the
                // tool through ILogService, so callers have to handle a null view.
                default:
                    view = null;
                    var logTools = WorkItem.Services.Get<ILogService>();
                    logTools.AddToView(string.Format("Tool '{0}' has not been implemented yet.", viewname), TraceEventType.Warning);
                    break;
            }
            return view;

        }


    }
}
