// Stand-in for the host's project data assemblies (project node data, profile plot chart settings
// and the project file operations service), which cannot be had here: plain data classes.
using LANNOLOR.Amelia.ProjectNodeData.Interface;

namespace LANNOLOR.Amelia.ProjectNodeData.Interface
{
    /// <summary>Data a module keeps in the project file.</summary>
    public interface IProjectData
    {
    }
}

namespace LANNOLOR.Amelia.ProjectNodeData
{
    /// <summary>The root entry of the profile plot data.</summary>
    public class ProfilePlotRootData : IProjectData
    {
        public int SubnodeCount { get; set; }
    }
}

namespace LANNOLOR.Amelia.ProjectNodeData.ProfilePlotCommon
{
    /// <summary>Profile plot settings as saved in the project.</summary>
    public class ProfilePlotData : IProjectData
    {
        public string Title { get; set; }
        public bool ShowGrid { get; set; }
        public bool ShowGroundLevel { get; set; }
    }
}

namespace LANNOLOR.Chart.ProfilePlot.Interface
{
    /// <summary>How a profile plot is drawn.</summary>
    public class ProfilePlotAppearance
    {
        public ProfilePlotAppearance()
        {
            Title = "Profile plot";
            ShowGrid = true;
            ShowGroundLevel = true;
        }

        public string Title { get; set; }
        public bool ShowGrid { get; set; }
        public bool ShowGroundLevel { get; set; }
    }
}

namespace LANNOLOR.Amelia.ProjectLoaderPFS.Interface.Service
{
    public interface IProjectFileOperations
    {
        string ProjectFilePath { get; }
    }

    public class ProjectFileOperations : IProjectFileOperations
    {
        public string ProjectFilePath { get; set; }
    }
}
