using System;
using System.Collections.Generic;
using EZData;
using UnityClient;

/// <summary>
/// The "Collected!" popup: lists the rewards just received. Collect takes them (OnCollect) and
/// closes the popup; Close empties the list and raises OnClose.
/// </summary>
public class CollectedPopup : Context, IVisible
{
    public enum Item
    {
        Gold,
        Crystals,
        Goblet,
        Ability,
        NextHero,
        CharacterUnlock,
        Slot,
        Refill,
        VIP
    }

    /// <summary>
    /// The chest a reward came out of.
    /// </summary>
    public enum ChestType
    {
        Steel
    }

    private readonly Collection<CollectedItemInfo> _privateItems = new Collection<CollectedItemInfo>();
    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    private readonly Property<bool> _privateAnimateProperty = new Property<bool>();

    public event Action OnCollect;
    public event Action OnClose;

    public void AddItem(CollectedItemInfo item)
    {
        Items.Add(item);
    }

    public void AddItems(IEnumerable<CollectedItemInfo> items)
    {
        foreach (var item in items)
        {
            AddItem(item);
        }
    }

    /// <summary>
    /// With animate, the items fly to the header when collected.
    /// </summary>
    public void Show(bool animate = true)
    {
        Animate = animate;
        Visible = true;
    }

    public void Collect()
    {
        if (OnCollect != null)
        {
            OnCollect();
        }
        Close();
    }

    public void Close()
    {
        Visible = false;
        Items.Clear();
        if (OnClose != null)
        {
            OnClose();
        }
    }

    public Collection<CollectedItemInfo> Items
    {
        get { return _privateItems; }
    }

    public Property<bool> VisibleProperty
    {
        get { return _privateVisibleProperty; }
    }

    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value, false); }
    }

    public Property<bool> AnimateProperty
    {
        get { return _privateAnimateProperty; }
    }

    public bool Animate
    {
        get { return AnimateProperty.GetValue(); }
        set { AnimateProperty.SetValue(value, false); }
    }
}
