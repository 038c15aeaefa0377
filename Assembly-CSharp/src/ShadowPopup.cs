/*
 * Shows a shared backdrop while any registered popup is visible. Register subscribes to each
 * popup's VisibleProperty, and TryShowOrClose recomputes Visible from all of them. A tap on the
 * backdrop closes the first popup in the PopupQueue.
 */
using EZData;
using Ninject;
using UnityEngine;
using Assets.Scripts.Contexts.MenuContext.Popup;
using System.Collections.Generic;

public class ShadowPopup : Context
{
    public ShadowPopup() 
    {
    }

    [Inject]
    public PopupQueue PopupQueue { get; set; }

    private List<IQueablePopup> visuals = new List<IQueablePopup>();
    
    public void Register(IQueablePopup visual)
    {
        // Null and repeated registrations are ignored, so the change handler is attached only once
        // per popup.
        if (visual == null || visuals.Contains(visual))
            return;

        visuals.Add(visual);
        visual.VisibleProperty.OnChange += TryShowOrClose;
    }

    private void TryShowOrClose()
    {
        // Turns visible as soon as one registered popup is visible; otherwise hides.
        foreach (var v in visuals)
        {
            if (v == null)
                continue;
            
            if (v.Visible)
            {
                VisibleProperty.SetValue(true);
                return;
            }
        }

        VisibleProperty.SetValue(false);
    }

    public void ShadowTap()
    {
        PopupQueue.CloseFirst();
    }

	private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
	public Property<bool> VisibleProperty => _privateVisibleProperty;

	public bool Visible
	{
		get => VisibleProperty.GetValue();
		set => VisibleProperty.SetValue(value);
	}
}
