/*
 * Archer menu hero: loads the Archer_menu prefab through the Resource attribute and layers archer
 * armory sounds over the base view's animations, playing each sound on channels 0 and 1 of a
 * source registered over the base AudioSource.
 */
using Uniject;

namespace QuaneRel.Heroes.Idle.Views
{
    public class IdleArcherView : BaseIdleView
    {
        public IdleArcherView([Resource("GameEntities/IdleHeroes/Archer_menu")] TestableGameObject knight) : base(knight)
        {
            _armorySource = AudioManager.Instance.RegisterArmorySource<CharacterArmorySound.ArcherArmory>(_source);
        }
        CustomAudioSource<CharacterArmorySound.ArcherArmory> _armorySource;
        public override void PlayArmorAnimation(UnityClient.Store.Armors.Armor armor)
        {
            // The sound plays only when the armor title names an ArcherArmory member, which keeps
            // Enum.Parse from throwing; the animation runs either way.
            if (CheckSoundName(_armorySource.GetSourceType(), armor.Title))
            {
                var armory = (CharacterArmorySound.ArcherArmory)System.Enum.Parse(typeof(CharacterArmorySound.ArcherArmory),armor.Title);
                _armorySource.PlaySound(armory, loop:false, channel: 0);
                _armorySource.PlaySound(armory, loop:false, channel: 1);
            }
            base.PlayArmorAnimation(armor);
        }

        public override void PlayDemoAnimation()
        {
            // Returning early keeps the Tap sound tied to taps the base will actually act on, so
            // the base reset branch is never reached from here.
            if(Interactable == false)
                return;
            _armorySource.PlaySound(CharacterArmorySound.ArcherArmory.Tap, loop: false, channel: 0);
            _armorySource.PlaySound(CharacterArmorySound.ArcherArmory.Tap, loop: false, channel: 1);
            base.PlayDemoAnimation();
        }
        
        public override void PlayLevelUpAnimation()
        {
            _armorySource.PlaySound(CharacterArmorySound.ArcherArmory.Win, loop: false, channel: 0);
            _armorySource.PlaySound(CharacterArmorySound.ArcherArmory.Win, loop: false, channel: 1);
            base.PlayLevelUpAnimation();
        }

        public override void Destroy()
        {
            // The source is removed before the base destroys the game object that owns its
            // AudioSource.
            AudioManager.Instance.RemoveSource(_armorySource);
            base.Destroy();
        }
    }
}
