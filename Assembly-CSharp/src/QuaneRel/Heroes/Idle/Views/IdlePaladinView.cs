/*
 * Paladin menu hero: Paladin_menu prefab plus paladin armory sounds, each played on channels 0 and
 * 1 as the base view runs its animations.
 */
using Uniject;

namespace QuaneRel.Heroes.Idle.Views
{
    public class IdlePaladinView : BaseIdleView
    {
        public IdlePaladinView([Resource("GameEntities/IdleHeroes/Paladin_menu")] TestableGameObject knight) : base(knight)
        {
            _armorySource = AudioManager.Instance.RegisterArmorySource<CharacterArmorySound.PaladinArmory>(_source);
        }
        CustomAudioSource<CharacterArmorySound.PaladinArmory> _armorySource;
        public override void PlayArmorAnimation(UnityClient.Store.Armors.Armor armor)
        {
            // The sound needs an armor title that exactly names a PaladinArmory member, which
            // keeps Enum.Parse from throwing; the base armor animation is started in either case.
            if (CheckSoundName(_armorySource.GetSourceType(), armor.Title))
            {
                var armory = (CharacterArmorySound.PaladinArmory)System.Enum.Parse(typeof(CharacterArmorySound.PaladinArmory),armor.Title);
                _armorySource.PlaySound(armory, loop:false, channel: 0);
                _armorySource.PlaySound(armory, loop:false, channel: 1);
            }
            base.PlayArmorAnimation(armor);
        }

        public override void PlayDemoAnimation()
        {
            // Not interactable means no Tap sound and no base call, so the demo trigger is neither
            // set nor reset from here.
            if(Interactable == false)
                return;
            _armorySource.PlaySound(CharacterArmorySound.PaladinArmory.Tap, loop: false, channel: 0);
            _armorySource.PlaySound(CharacterArmorySound.PaladinArmory.Tap, loop: false, channel: 1);
            base.PlayDemoAnimation();
        }

        public override void PlayLevelUpAnimation()
        {
           _armorySource.PlaySound(CharacterArmorySound.PaladinArmory.Win, loop: false, channel: 0);
           _armorySource.PlaySound(CharacterArmorySound.PaladinArmory.Win, loop: false, channel: 1);
            base.PlayLevelUpAnimation();
        }
        public override void Destroy()
        {
            // Unregisters the source before base.Destroy removes the game object that holds its
            // AudioSource.
            AudioManager.Instance.RemoveSource(_armorySource);
            base.Destroy();
        }
    }
}
