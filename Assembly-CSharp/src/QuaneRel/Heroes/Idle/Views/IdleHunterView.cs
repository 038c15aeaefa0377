/*
 * Hunter menu hero: injects the Hunter_menu prefab and adds hunter armory sounds to the base
 * animations, sending each sound to channels 0 and 1 of a source built on the base view's
 * AudioSource.
 */
using Uniject;

namespace QuaneRel.Heroes.Idle.Views
{
    public class IdleHunterView : BaseIdleView
    {
        public IdleHunterView([Resource("GameEntities/IdleHeroes/Hunter_menu")] TestableGameObject knight) : base(knight)
        {
            _armorySource = AudioManager.Instance.RegisterArmorySource<CharacterArmorySound.HunterArmory>(_source);
        }
        CustomAudioSource<CharacterArmorySound.HunterArmory> _armorySource;
        public override void PlayArmorAnimation(UnityClient.Store.Armors.Armor armor)
        {
            // The title must match a HunterArmory member name exactly before Enum.Parse runs;
            // otherwise no sound plays, but the base armor animation still does.
            if (CheckSoundName(_armorySource.GetSourceType(), armor.Title))
            {
                var armory = (CharacterArmorySound.HunterArmory)System.Enum.Parse(typeof(CharacterArmorySound.HunterArmory),armor.Title);
                _armorySource.PlaySound(armory, loop:false, channel: 0);
                _armorySource.PlaySound(armory, loop:false, channel: 1);
            }
            base.PlayArmorAnimation(armor);
        }
        public override void PlayDemoAnimation()
        {
            // When the hero is not in its idle-in-menu state, neither the Tap sound nor the demo
            // trigger is issued.
            if(Interactable == false)
                return;
            _armorySource.PlaySound(CharacterArmorySound.HunterArmory.Tap, loop: false, channel: 0);
            _armorySource.PlaySound(CharacterArmorySound.HunterArmory.Tap, loop: false, channel: 1);
            base.PlayDemoAnimation();
        }
        
        public override void PlayLevelUpAnimation()
        {
            _armorySource.PlaySound(CharacterArmorySound.HunterArmory.Win, loop: false, channel: 0);
            _armorySource.PlaySound(CharacterArmorySound.HunterArmory.Win, loop: false, channel: 1);
            base.PlayLevelUpAnimation();
        }
        public override void Destroy()
        {
            // Unregisters the source first, because the base destroys the object carrying the
            // AudioSource it wraps.
            AudioManager.Instance.RemoveSource(_armorySource);
            base.Destroy();
        }
    }
}
