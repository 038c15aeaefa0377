/*
 * Knight menu hero: uses the Knight_menu prefab and the warrior armory sound set, playing each
 * sound on channels 0 and 1 alongside the base view's animator triggers and armor bools.
 */
using Uniject;

namespace QuaneRel.Heroes.Idle.Views
{
    public class IdleKnightView : BaseIdleView
    {
        public IdleKnightView([Resource("GameEntities/IdleHeroes/Knight_menu")] TestableGameObject knight) : base(knight)
        {
            _armorySource = AudioManager.Instance.RegisterArmorySource<CharacterArmorySound.WarriorArmory>(_source);
        }

        private CustomAudioSource<CharacterArmorySound.WarriorArmory> _armorySource;
        public override void PlayArmorAnimation(UnityClient.Store.Armors.Armor armor)
        {
            // Only titles that exactly name a WarriorArmory member get a sound, so Enum.Parse
            // never sees an unknown name; the base armor animation runs regardless.
            if (CheckSoundName(_armorySource.GetSourceType(), armor.Title))
            {
                var armory = (CharacterArmorySound.WarriorArmory)System.Enum.Parse(typeof(CharacterArmorySound.WarriorArmory),armor.Title);
                _armorySource.PlaySound(armory, loop:false, channel: 0);
                _armorySource.PlaySound(armory, loop:false, channel: 1);
            }
            base.PlayArmorAnimation(armor);
        }

        public override void PlayDemoAnimation()
        {
            // Skips both the Tap sound and the base call when not interactable, so nothing plays
            // during another animation.
            if(Interactable == false)
                return;
            _armorySource.PlaySound(CharacterArmorySound.WarriorArmory.Tap, loop: false, channel: 0);
            _armorySource.PlaySound(CharacterArmorySound.WarriorArmory.Tap, loop: false, channel: 1);
            base.PlayDemoAnimation();
        }

        public override void PlayLevelUpAnimation()
        {
            _armorySource.PlaySound(CharacterArmorySound.WarriorArmory.Win, loop: false, channel: 0);
            _armorySource.PlaySound(CharacterArmorySound.WarriorArmory.Win, loop: false, channel: 1);
            base.PlayLevelUpAnimation();
        }
        public override void Destroy()
        {
            // The audio source is released before the base tears down the game object that holds
            // its AudioSource.
            AudioManager.Instance.RemoveSource(_armorySource);
            base.Destroy();
        }
    }
}
