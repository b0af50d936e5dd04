using System.Windows.Forms;

// Views of tools whose logic is not part of this module: each opens as an empty view.

namespace LANNOLOR.Amelia.Tools.CatchmentUI
{
    /// <summary>
    /// Catchment delineation
    /// </summary>
    public class DelineationWizard : UserControl
    {
    }
}

namespace LANNOLOR.Amelia.Tools.InterpolationToolUI
{
    /// <summary>
    /// Interpolation
    /// </summary>
    public class InterpolationForm : UserControl
    {
    }
}

namespace LANNOLOR.Amelia.Tools.BoundaryNavigator
{
    /// <summary>
    /// Boundary navigator
    /// </summary>
    public class BoundaryNavigatorView : UserControl
    {
    }
}

namespace LANNOLOR.Amelia.Tools.SimplificationUI
{
    /// <summary>
    /// Network simplification
    /// </summary>
    public class SimplificationWzForm : UserControl
    {
    }
}

namespace LANNOLOR.Amelia.Tools.ReportingUI
{
    /// <summary>
    /// Model report
    /// </summary>
    public class ReportForm : UserControl
    {
    }
}

namespace LANNOLOR.Amelia.Tools.BatchManager
{
    /// <summary>
    /// Batch manager
    /// </summary>
    public class BatchManagerForm : UserControl
    {
    }
}

namespace LANNOLOR.Amelia.Tools.ImportUI
{
    /// <summary>
    /// Import
    /// </summary>
    public class SimpleImportForm : UserControl
    {
    }

    /// <summary>
    /// Advanced import
    /// </summary>
    public class AdvanceImportForm : UserControl
    {
    }
}

namespace LANNOLOR.Amelia.Tools.ConfigTool
{
    /// <summary>
    /// Engine configuration
    /// </summary>
    public class ConfigForm : UserControl
    {
    }
}

namespace LANNOLOR.Amelia.Tools.SubmodelManagerUI
{
    /// <summary>
    /// Submodel manager
    /// </summary>
    public class SubmodelManagerForm : UserControl
    {
    }
}
