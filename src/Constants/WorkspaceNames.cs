namespace LANNOLOR.Amelia.Tools.Constants
{
    /// <summary>
    /// Workspace names
    /// </summary>
    public class WorkspaceNames : LANNOLOR.Amelia.Tools.Interface.Constants.WorkspaceNames
    {
    }
}
