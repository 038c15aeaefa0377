namespace UnityClient.UI
{
    /// <summary>
    /// One panel a tutorial trigger watches and the visibility it expects of it.
    /// </summary>
    public class PanelOpenCloseData
    {
        public PanelType CheckPanel;
        public bool IsVisible;
    }
}
