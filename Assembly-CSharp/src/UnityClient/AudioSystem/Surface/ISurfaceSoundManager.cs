
/*
 * Lets hero audio managers be added to and removed from surface sound handling.
 */
namespace UnityClient.AudioSystem.Surface
{
    public interface ISurfaceSoundManager
    {
        void AddHeroAudio(HeroAudioManager heroAudio);
        void RemoveHeroAudio(HeroAudioManager heroAudio);
    }
}
