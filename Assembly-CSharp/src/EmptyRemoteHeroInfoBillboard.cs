/*
 * A do-nothing IRemoteHeroInfoBillboard built on a TestableGameObject, usable wherever a billboard
 * is required but nothing should be drawn. Its methods and setters discard their input, Visible
 * and UpdateEnabled always read false, and CrosshairSight is null. Only CalcVisibility and Name
 * keep what is assigned to them.
 */
using UnityClient.Heroes;
using UnityClient.Heroes.Models;
using Uniject;
using UnityEngine;


public class EmptyRemoteHeroInfoBillboard : TestableComponent, IRemoteHeroInfoBillboard
{
    public EmptyRemoteHeroInfoBillboard(TestableGameObject obj) : base(obj) { }

    public void SetHero(Hero hero)
    {
    }

    public void SetParent(ITransform parent)
    {
    }

    public void SetAnchorPoint(ITransform point)
    {
    }

    public void SetTransform(ITransform transform)
    {
    }

    public bool Visible
    {
        get
        {
            return false;
        }
        set
        {
        }
    }

    public bool CalcVisibility { get; set; }

    public void Repeate()
    {
    }

    public string Name { get; set; }

    public bool Crown
    {
        set
        {
        }
    }

    public Transform CrosshairSight
    {
        get
        {
            // Callers that read the sight from this billboard get null and must check for it.
            return null;
        }
    }

    public bool UpdateEnabled
    {
        get
        {
            return false;
        }
        set
        {
        }
    }

    public void Destroy()
    {
    }

    public void SetLocalHero(Hero hero)
    {
    }
}
