using UniRx;
using UnityEngine;

namespace UnityClient.Heroes.Models
{
    /// <summary>
    /// Name and HP of a hero shown over a target transform. HP is shown as a fraction of 1000.
    /// </summary>
    public class NGUIBillboard
    {
        private const int HP_MAX_VAL = 1000;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public NGUIBillboard(string playerName, Transform target)
        {
            PlayerName = playerName;
            Target = target;
        }

        public string PlayerName { get; private set; }

        public Transform Target { get; private set; }

        public float Hp { get; private set; }

        /// <summary>
        /// Follows the hero's HP from now on; a previous hero is no longer followed.
        /// </summary>
        public void SetHero(Hero hero)
        {
            _disposables.Clear();
            hero.Hp.Subscribe(hp => Hp = (float)hp / HP_MAX_VAL).AddTo(_disposables);
        }
    }
}
