/*
 * Holds the module's command names as public string constants, each value spelled exactly like its
 * field name, so code can name a command by a checked identifier instead of a repeated literal.
 * These are const fields, so C# copies each value into every assembly that uses it when that
 * assembly is built; a changed value takes effect there only after those assemblies are rebuilt.
 * Values must stay unique, because two constants with the same text would name one command.
 */
namespace LANNOLOR.Amelia.Tools
{
    /// <summary>
    /// Names of the module's commands
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// The four CSTool names match the storm-water forms in this module, whose captions come
        /// from resources named the same with Caption added, such as CSToolAutoConnectionCaption.
        /// </summary>
        public const string CSToolAutoConnection = "CSToolAutoConnection";
        public const string CSToolCrossSectionGeneration = "CSToolCrossSectionGeneration";
        public const string CSToolLateralSnapping = "CSToolLateralSnapping";
        public const string CSToolSequentialLabeling = "CSToolSequentialLabeling";
        public const string Tool2DCoupleCommand = "Tool2DCoupleCommand";
        public const string Tool2DCoupledCellsShowCommand = "Tool2DCoupledCellsShowCommand";
        public const string Tool2DCoupledNodesShowCommand = "Tool2DCoupledNodesShowCommand";
        public const string Tool2DShowDemDiffCommand = "Tool2DShowDemDiffCommand";
        public const string Tool2DShowJKCommand = "Tool2DShowJKCommand";
        public const string Tool2DUncoupleCommand = "Tool2DUncoupleCommand";
        public const string Tool2DZoomJKCommand = "Tool2DZoomJKCommand";
        /// <summary>
        /// A command is found by exact string match. In the CommandCollection shown in this
        /// document, asking for a name that is not yet known creates a new, empty command instead
        /// of failing, so a misspelled literal elsewhere gives a command with no handlers rather
        /// than an error.
        /// </summary>
        public const string ToolBatchManagerCommand = "ToolBatchManagerCommand";
        public const string ToolBookmarkCommand = "ToolBookmarkCommand";
        public const string ToolBoundaryNaviCommand = "ToolBoundaryNaviCommand";
        public const string ToolCSEngineConfigurationCommand = "ToolCSEngineConfigurationCommand";
        public const string ToolCatchmentConnectedShowCommand = "ToolCatchmentConnectedShowCommand";
        public const string ToolCatchmentConnectionCommand = "ToolCatchmentConnectionCommand";
        public const string ToolCatchmentDisconnectedShowCommand = "ToolCatchmentDisconnectedShowCommand";
        public const string ToolCatchmentGapCommand = "ToolCatchmentGapCommand";
        public const string ToolCatchmentOverlapCommand = "ToolCatchmentOverlapCommand";
        public const string ToolCatchmentProcessingCommand = "ToolCatchmentProcessingCommand";
        public const string ToolCatchmentSlopeCommand = "ToolCatchmentSlopeCommand";
        public const string ToolClimateChangeCommand = "ToolClimateChangeCommand";
        public const string ToolCloneDatabaseCommand = "ToolCloneDatabaseCommand";
        public const string ToolErrorLogCommand = "ToolErrorLogCommand";
        public const string ToolImportAdvancedCommand = "ToolImportAdvancedCommand";
        public const string ToolImportCommand = "ToolImportCommand";
        public const string ToolInterpolationCommand = "ToolInterpolationCommand";
        public const string ToolLoadShowConnectedCommand = "ToolLoadShowConnectedCommand";
        public const string ToolLoadShowDisconnectedCommand = "ToolLoadShowDisconnectedCommand";
        public const string ToolModelConfigurationCommand = "ToolModelConfigurationCommand";
        public const string ToolProfilePlotCommand = "ToolProfilePlotCommand";
        public const string ToolReportCommand = "ToolReportCommand";
        public const string ToolSQLCommandCommand = "ToolSQLCommandCommand";
        public const string ToolSelectManagerCommand = "ToolSelectManagerCommand";
        public const string ToolSimplificationCommand = "ToolSimplificationCommand";
        public const string ToolSubmodelManagerCommand = "ToolSubmodelManagerCommand";
        public const string ToolSummaryCommand = "ToolSummaryCommand";
        public const string ToolUserDefinedCommand = "ToolUserDefinedCommand";
        /// <summary>
        /// These two names start with Tools, not Tool like the rest, and the values keep that
        /// spelling, so anything matching on them must use it as written.
        /// </summary>
        public const string ToolsCatchmentDelineationCommand = "ToolsCatchmentDelineationCommand";
        public const string ToolsCityUserToolsCommand = "ToolsCityUserToolsCommand";
    }
}
