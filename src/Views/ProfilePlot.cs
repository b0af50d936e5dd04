using System.Collections.Generic;
using System.Windows.Forms;
using LANNOLOR.Amelia.ProjectNodeData;
using LANNOLOR.Amelia.ProjectNodeData.Interface;
using LANNOLOR.Amelia.ProjectNodeData.ProfilePlotCommon;
using LANNOLOR.Amelia.Tools.ToolCommon;
using LANNOLOR.Chart.ProfilePlot.Interface;

namespace LANNOLOR.Amelia.Tools.ProfilePlotUI
{
    /// <summary>
    /// The profile plot settings, editable.
    /// </summary>
    public class ProfilePlotForm : ToolView
    {
        public ProfilePlotForm()
            : base("Profile Plot")
        {
            ProfilePlotAppearance = new ProfilePlotAppearance();
            // The settings loaded with the project, when there are some, else the defaults.
            IProjectData saved;
            if (ProfilePlotPresenter.ProfilePlotInfoData != null && ProfilePlotPresenter.ProfilePlotInfoData.TryGetValue("ProfilePlot_1", out saved))
            {
                var data = (ProfilePlotData)saved;
                ProfilePlotAppearance.Title = data.Title;
                ProfilePlotAppearance.ShowGrid = data.ShowGrid;
                ProfilePlotAppearance.ShowGroundLevel = data.ShowGroundLevel;
            }
            AddField("appearance", "Appearance", new PropertyGrid { SelectedObject = ProfilePlotAppearance, Height = 200 });
        }

        public ProfilePlotAppearance ProfilePlotAppearance { get; private set; }
    }

    /// <summary>
    /// The profile plot data that the module keeps in the project.
    /// </summary>
    public static class ProfilePlotPresenter
    {
        public static ProfilePlotRootData ProfilePlotRootData { get; set; }

        public static Dictionary<string, IProjectData> ProfilePlotInfoData { get; set; }
    }

    public static class ProfilePlotPresenterEx
    {
        /// <summary>
        /// The settings as project data.
        /// </summary>
        public static ProfilePlotData AsProfilePlotData(this ProfilePlotAppearance appearance)
        {
            return new ProfilePlotData { Title = appearance.Title, ShowGrid = appearance.ShowGrid, ShowGroundLevel = appearance.ShowGroundLevel };
        }
    }
}
