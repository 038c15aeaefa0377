/*
 * An info billboard bound to a hero and an anchor transform. It has switches for visibility,
 * visibility calculation, a crown and updating, exposes a crosshair sight transform, and can be
 * destroyed.
 */
using UnityClient.Heroes.Models;
using UnityClient.MeleeSystem;
using UnityEngine;

namespace UnityClient.Heroes
{
    public interface IRemoteHeroInfoBillboard
    {
        void SetHero(Hero hero);
        void SetAnchorPoint(Uniject.ITransform point);

        bool CalcVisibility { get; set; }
        bool Crown { set; }
        bool Visible { get; set; }
        Transform CrosshairSight { get; }
		bool UpdateEnabled { get; set; }
        void Destroy();
    }
}
