namespace Tutorial.Menu
{
    /// <summary>
    /// After the armory (specials) part of phase 3: points the player to the ability library, like
    /// AfterPuchaseNameHandler does in phase 2.
    /// </summary>
    public class AfterSpecialsHandler : AfterPuchaseNameHandler
    {
        public AfterSpecialsHandler(string descriptionAfterNamePurchasing) : base(descriptionAfterNamePurchasing)
        {
        }

        protected override void SaveProgress()
        {
            SaveCurrentHandlerToPhase3();
        }
    }
}
