namespace LANNOLOR.Amelia.Tools.Constants
{
    /// <summary>
    /// UIExtensionSites names
    /// </summary>
    public class UIExtensionSiteNames : LANNOLOR.Amelia.Tools.Interface.Constants.UIExtensionSiteNames
    {
    }
}
