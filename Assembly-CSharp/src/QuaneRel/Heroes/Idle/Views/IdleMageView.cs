/*
 * Mage menu hero: loads the Mage_menu prefab and plays mage armory sounds on channels 0 and 1
 * whenever the base view shows an armor, a tap or a level-up.
 */
using Uniject;

namespace QuaneRel.Heroes.Idle.Views
{
    public class IdleMageView : BaseIdleView
    {
        public IdleMageView([Resource("GameEntities/IdleHeroes/Mage_menu")] TestableGameObject knight) : base(knight)
        {
            _armorySource = AudioManager.Instance.RegisterArmorySource<CharacterArmorySound.MageArmory>(_source);
        }

        private CustomAudioSource<CharacterArmorySound.MageArmory> _armorySource;
        public override void PlayArmorAnimation(UnityClient.Store.Armors.Armor armor)
        {
            // A sound is chosen only when the armor title exactly names a MageArmory member, which
            // keeps Enum.Parse from throwing; the animation is started whether or not a sound
            // matched.
            if (CheckSoundName(_armorySource.GetSourceType(), armor.Title))
            {
                var armory = (CharacterArmorySound.MageArmory)System.Enum.Parse(typeof(CharacterArmorySound.MageArmory),armor.Title);
                _armorySource.PlaySound(armory, loop:false, channel: 0);
                _armorySource.PlaySound(armory, loop:false, channel: 1);
            }
            base.PlayArmorAnimation(armor);
        }

        public override void PlayDemoAnimation()
        {
            // A tap while the hero is not idle in the menu produces no sound and no trigger.
            if(Interactable == false)
                return;
            _armorySource.PlaySound(CharacterArmorySound.MageArmory.Tap, loop: false, channel: 0);
            _armorySource.PlaySound(CharacterArmorySound.MageArmory.Tap, loop: false, channel: 1);
            base.PlayDemoAnimation();
        }

        public override void PlayLevelUpAnimation()
        {
            _armorySource.PlaySound(CharacterArmorySound.MageArmory.Win, loop: false, channel: 0);
            _armorySource.PlaySound(CharacterArmorySound.MageArmory.Win, loop: false, channel: 1);
            base.PlayLevelUpAnimation();
        }

        public override void Destroy()
        {
            // Drops the registered source before the base destroys the object whose AudioSource it
            // uses.
            AudioManager.Instance.RemoveSource(_armorySource);
            base.Destroy();
        }

    }
}
