using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Chests
{
    /// <summary>
    /// Puts chests reported by the server on the chest screen: a new chest into a slot, an
    /// unlocked one refreshed in its slot and popup.
    /// </summary>
    public class ChestContext : EZData.Context
    {
        private readonly ChestManager _chestManager;

        public ChestContext(ChestManager chestManager)
        {
            _chestManager = chestManager;
        }

        public void Create(UserChest userChest)
        {
            _chestManager.ChestCollected.OnNext(userChest);
        }

        public void Unlock(UserChest userChest)
        {
            _chestManager.ChestReloaded.OnNext(userChest);
        }
    }
}
