/*
 * A hero audio manager that can be configured and destroyed, and is given its owning hero.
 */
using UnityClient.Heroes.Models;
using UnityClient.Unsorted;

namespace UnityClient.AudioSystem
{
    public interface IHeroAudioManager : IConfigurable, IDestoyable
    {
        Hero Owner { set; }
    }
}
