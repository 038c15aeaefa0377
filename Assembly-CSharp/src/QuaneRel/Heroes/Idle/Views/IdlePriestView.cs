/*
 * Priest menu hero: loads the Priest_menu prefab and adds priest armory sounds on channels 0 and 1
 * to the base view's armor, tap and level-up animations.
 */
using Uniject;

namespace QuaneRel.Heroes.Idle.Views
{
    public class IdlePriestView : BaseIdleView
    {
        public IdlePriestView([Resource("GameEntities/IdleHeroes/Priest_menu")] TestableGameObject knight) : base(knight)
        {
            _armorySource = AudioManager.Instance.RegisterArmorySource<CharacterArmorySound.PriestArmory>(_source);
        }
        
        CustomAudioSource<CharacterArmorySound.PriestArmory> _armorySource;
        public override void PlayArmorAnimation(UnityClient.Store.Armors.Armor armor)
        {
            // Enum.Parse runs only after the title is confirmed as an exact PriestArmory member
            // name; other titles get the animation without a sound.
            if (CheckSoundName(_armorySource.GetSourceType(), armor.Title))
            {
                var armory = (CharacterArmorySound.PriestArmory)System.Enum.Parse(typeof(CharacterArmorySound.PriestArmory),armor.Title);
                _armorySource.PlaySound(armory, loop:false, channel: 0);
                _armorySource.PlaySound(armory, loop:false, channel: 1);
            }
            base.PlayArmorAnimation(armor);
        }

        public override void PlayDemoAnimation()
        {
            // Exits before any sound unless the hero is idle in the menu, matching the state in
            // which the base would set the demo trigger.
            if(Interactable == false)
                return;
            _armorySource.PlaySound(CharacterArmorySound.PriestArmory.Tap, loop: false, channel: 0);
            _armorySource.PlaySound(CharacterArmorySound.PriestArmory.Tap, loop: false, channel: 1);
            base.PlayDemoAnimation();
        }
        public override void PlayLevelUpAnimation()
        {
            _armorySource.PlaySound(CharacterArmorySound.PriestArmory.Win, loop: false, channel: 0);
            _armorySource.PlaySound(CharacterArmorySound.PriestArmory.Win, loop: false, channel: 1);
            base.PlayLevelUpAnimation();
        }

        public override void Destroy()
        {
            // The source is removed while its AudioSource still exists, since the base then
            // destroys the object that owns it.
            AudioManager.Instance.RemoveSource(_armorySource);
            base.Destroy();
        }
    }
}
