namespace LANNOLOR.Amelia.Tools.Interface.Constants
{
    /// <summary>
    /// Command names
    /// </summary>
    public class CommandNames : LANNOLOR.Amelia.Infrastructure.Interface.CommandNames
    {
    }

    /// <summary>
    /// Event topic names
    /// </summary>
    public class EventTopicNames : LANNOLOR.Amelia.Infrastructure.Interface.EventTopicNames
    {
    }

    /// <summary>
    /// UIExtensionSites names
    /// </summary>
    public class UIExtensionSiteNames : LANNOLOR.Amelia.Infrastructure.Interface.UIExtensionSiteNames
    {
    }

    /// <summary>
    /// Workspace names
    /// </summary>
    public class WorkspaceNames : LANNOLOR.Amelia.Infrastructure.Interface.WorkspaceNames
    {
    }
}
