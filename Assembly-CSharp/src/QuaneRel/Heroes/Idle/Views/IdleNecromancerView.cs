/*
 * Necromancer menu hero: injects the Necromancer_menu prefab and pairs the base view's armor, tap
 * and level-up animations with necromancer armory sounds played on channels 0 and 1.
 */
using Uniject;

namespace QuaneRel.Heroes.Idle.Views
{
    public class IdleNecromancerView : BaseIdleView
    {
        public IdleNecromancerView([Resource("GameEntities/IdleHeroes/Necromancer_menu")] TestableGameObject knight) : base(knight)
        {
            _armorySource = AudioManager.Instance.RegisterArmorySource<CharacterArmorySound.NecromancerArmory>(_source);
        }
        
        CustomAudioSource<CharacterArmorySound.NecromancerArmory> _armorySource;
        public override void PlayArmorAnimation(UnityClient.Store.Armors.Armor armor)
        {
            // Guards Enum.Parse by first checking that the title exactly names a NecromancerArmory
            // member; unmatched titles play silently, but the base armor animation still runs.
            if (CheckSoundName(_armorySource.GetSourceType(), armor.Title))
            {
                var armory = (CharacterArmorySound.NecromancerArmory)System.Enum.Parse(typeof(CharacterArmorySound.NecromancerArmory),armor.Title);
                _armorySource.PlaySound(armory, loop:false, channel: 0);
                _armorySource.PlaySound(armory, loop:false, channel: 1);
            }
            base.PlayArmorAnimation(armor);
        }

        public override void PlayDemoAnimation()
        {
            // A tap outside the idle-in-menu state returns here, so neither the Tap sound nor the
            // demo trigger is issued.
            if(Interactable == false)
                return;
            _armorySource.PlaySound(CharacterArmorySound.NecromancerArmory.Tap, loop: false, channel: 0);
            _armorySource.PlaySound(CharacterArmorySound.NecromancerArmory.Tap, loop: false, channel: 1);
            base.PlayDemoAnimation();
        }

        public override void PlayLevelUpAnimation()
        {
            _armorySource.PlaySound(CharacterArmorySound.NecromancerArmory.Win, loop: false, channel: 0);
            _armorySource.PlaySound(CharacterArmorySound.NecromancerArmory.Win, loop: false, channel: 1);
            base.PlayLevelUpAnimation();
        }
        
        public override void Destroy()
        {
            // The source is unregistered before the base destroys the object owning its
            // AudioSource, so no source is left pointing at a destroyed component.
            AudioManager.Instance.RemoveSource(_armorySource);
            base.Destroy();
        }
    }
}
