/*
 * The main match camera; it can be parented and is told whether the character attacks in melee.
 */
using Uniject;
using UnityClient.Common;

namespace UnityClient.GameMatch.GameObjects
{
    public interface IMainCamera : ICamera, IParentable
    {
        void SetCharacterAttackType(bool melee);
    }
}
