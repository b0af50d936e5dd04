namespace LANNOLOR.Amelia.Tools.Constants
{
    /// <summary>
    /// Command names
    /// </summary>
    public class CommandNames : LANNOLOR.Amelia.Tools.Interface.Constants.CommandNames
    {
    }
}
