namespace UnityClient.Store.Armors.Successors
{
    /// <summary>
    /// The armor has reached its last stage.
    /// </summary>
    public class NoUpgradesSuccessor : ArmorStoreSuccessor
    {
        public bool NoUpgrades
        {
            get { return Armor != null && Armor.NoUpgrades; }
        }

        protected override bool Holds
        {
            get { return NoUpgrades; }
        }
    }
}
