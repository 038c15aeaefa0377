/*
 * Monk menu hero: the Monk_menu prefab with monk armory sounds, each played on channels 0 and 1
 * over the base view's animations.
 */
using Uniject;

namespace QuaneRel.Heroes.Idle.Views
{
    public class IdleMonkView : BaseIdleView
    {
        public IdleMonkView([Resource("GameEntities/IdleHeroes/Monk_menu")] TestableGameObject knight) : base(knight)
        {
            _armorySource = AudioManager.Instance.RegisterArmorySource<CharacterArmorySound.MonkArmory>(_source);
        }
        CustomAudioSource<CharacterArmorySound.MonkArmory> _armorySource;

        public override void PlayArmorAnimation(UnityClient.Store.Armors.Armor armor)
        {
            // Titles without an exactly matching MonkArmory member skip the sound and the
            // Enum.Parse call, while the base still plays the armor animation.
            if (CheckSoundName(_armorySource.GetSourceType(), armor.Title))
            {
                var armory = (CharacterArmorySound.MonkArmory)System.Enum.Parse(typeof(CharacterArmorySound.MonkArmory),armor.Title);
                _armorySource.PlaySound(armory, loop:false, channel: 0);
                _armorySource.PlaySound(armory, loop:false, channel: 1);
            }
            base.PlayArmorAnimation(armor);
        }

        public override void PlayDemoAnimation()
        {
            // Returns before the Tap sound unless the base would set the demo trigger, so sound
            // and animation start together.
            if(Interactable == false)
                return;
            _armorySource.PlaySound(CharacterArmorySound.MonkArmory.Tap, loop: false, channel: 0);
            _armorySource.PlaySound(CharacterArmorySound.MonkArmory.Tap, loop: false, channel: 1);
            base.PlayDemoAnimation();
        }
        public override void PlayLevelUpAnimation()
        {
            _armorySource.PlaySound(CharacterArmorySound.MonkArmory.Win, loop: false, channel: 0);
            _armorySource.PlaySound(CharacterArmorySound.MonkArmory.Win, loop: false, channel: 1);
            base.PlayLevelUpAnimation();
        }
        public override void Destroy()
        {
            // Removal comes first, since base.Destroy destroys the game object that carries the
            // AudioSource behind this source.
            AudioManager.Instance.RemoveSource(_armorySource);
            base.Destroy();
        }
    }
}
