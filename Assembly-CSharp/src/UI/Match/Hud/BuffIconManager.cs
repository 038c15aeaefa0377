using EZData;
using UnityClient.AbilitySystem.Buffs;
using UnityClient.Heroes.Models;

namespace UI.Match.Hud
{
    /// <summary>
    /// Keeps one HUD icon per buff active on the owner hero.
    /// </summary>
    public class BuffIconManager : Context
    {
        private readonly Collection<BuffIcon> _privateIcons = new Collection<BuffIcon>();
        private Hero _owner;

        public Collection<BuffIcon> Icons
        {
            get { return _privateIcons; }
        }

        /// <summary>
        /// A new owner replaces the previous one, whose icons are dropped.
        /// </summary>
        public void SetOwner(Hero owner)
        {
            if (_owner != null)
            {
                _owner.BuffHandler.OnBuffActivated -= owner_OnBuffActivated;
                _owner.BuffHandler.OnBuffDeactivated -= owner_OnBuffDeactivated;
            }
            Icons.Clear();

            _owner = owner;
            _owner.BuffHandler.OnBuffActivated += owner_OnBuffActivated;
            _owner.BuffHandler.OnBuffDeactivated += owner_OnBuffDeactivated;
        }

        private void owner_OnBuffActivated(BasicBuff buff)
        {
            var icon = new BuffIcon();
            icon.Configure(buff.SharedSettings.Name);
            Icons.Add(icon);
        }

        /// <summary>
        /// Removes the first icon showing a buff of that name.
        /// </summary>
        private void owner_OnBuffDeactivated(BasicBuff buff)
        {
            for (int i = 0; i < Icons.Count; i++)
            {
                var icon = Icons.GetItem(i);
                if (icon.BuffName == buff.SharedSettings.Name)
                {
                    icon.Reset();
                    Icons.Remove(icon);
                    return;
                }
            }
        }
    }
}
