namespace UnityClient.Store.Armors.Successors
{
    /// <summary>
    /// The next stage needs a higher class level than the hero has.
    /// </summary>
    public class RequiredCharacterLevelSuccessor : ArmorStoreSuccessor
    {
        /// <summary>
        /// The class level needed, or -1 when none is.
        /// </summary>
        public int RequiredCharacterLevelForUpgrade
        {
            get { return Armor == null ? -1 : Armor.RequiredCharacterLevelForUpgrade; }
        }

        protected override bool Holds
        {
            get { return RequiredCharacterLevelForUpgrade != -1; }
        }
    }
}
