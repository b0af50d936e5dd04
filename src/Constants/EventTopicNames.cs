namespace LANNOLOR.Amelia.Tools.Constants
{
    /// <summary>
    /// Event topic names
    /// </summary>
    public class EventTopicNames : LANNOLOR.Amelia.Tools.Interface.Constants.EventTopicNames
    {
    }
}
