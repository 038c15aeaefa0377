namespace UnityClient.TutorialSystem.Tutorial
{
    /// <summary>
    /// One step of a tutorial, read from its JSON data: the assistant and its text (a localization
    /// key), the element to highlight, and the event that ends the step.
    /// </summary>
    public class SingleStepStaticData
    {
        public string Name;
        /// <summary>
        /// Not shown again when the tutorial resumes at this step; the step counts as done.
        /// </summary>
        public bool SkipThisStep;
        public AssistantPrefabType Assistant;
        public string AssistantText;
        public BacklightPrefabType Backlight;
        public string BacklightElement;
        public bool FreeTapButtonVisible;
        public BaseEventWaiters Waiter;
    }
}
