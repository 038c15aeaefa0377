/*
 * The idle hero view. It can be shown, parented, colored and placed through transform data. It
 * plays armor, demo, show-up and level-up animations, tracks the current armor and reports when an
 * armor animation finishes. It also takes a preset id and class name.
 */
using System;
using QuaneRel.InGame;
using UnityClient.Common;
using UnityClient.Store.Armors;
using UnityClient.Unsorted;

namespace UnityClient.Heroes
{
    public interface IIdleHeroView : IView, IVisible, IAnimatorEventHandler, IColorable, IDestoyable, IParentable
    {
        Armor CurrentArmor { get; }

        void PlayArmorAnimation(Armor armor);
        void StopArmorAnimation();
        event Action<Armor> OnArmorAnimationFinished;

        void PlayDemoAnimation();
        void PlayShowUpAnimation();
        void PlayLevelUpAnimation();

        TransformData TransformData { set; }

        void SetPreset(int id, string className);
    }
}
