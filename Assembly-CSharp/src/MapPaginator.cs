/*
 * Represents one page marker for a map list. It keeps a map index, looks up the matching map from
 * the context once at construction, exposes an active or passive sprite name through a bindable
 * property and, when clicked, selects that map. Selecting one marker clears all markers in the
 * context's paginator first.
 */
using UnityEngine;
using QuaneRel.Db;
using QuaneRel.Db.Model;
using QuaneRel.Db.Model.Entities;
using EZData;
using QuaneRel.Utils;
using UnityClient;

public class MapPaginator : Context
{
	private const string NORMAL_SPRITE_TYPE = "paginator_passive";
	private const string ACTIVE_SPRITE_TYPE = "paginator_active";

	private ExactlyMatchContext _context;
	private MapContext map;
	public bool selected;
	
	private readonly Property<string> _privateIconNameProperty = new Property<string>();
	
	public MapPaginator(ExactlyMatchContext context, int value)
	{
		_context = context;
		IconName = NORMAL_SPRITE_TYPE;
		Value = value;
		map = _context.Maps.GetItem(Value);
	}
	
	public int Value { get; private set; }
	
	/// <summary>
	/// If this marker is among the paginator items, DeSelect clears its flag too, which is why
	/// selected is set again afterwards.
	/// </summary>
	public void Select()
	{
		if (selected) return;
		selected = true;
		if(_context!=null)
		{	
		    foreach (var item in _context.Paginator.Items)
		    {
		        item.DeSelect();
		    }
		}
		selected = true;
		IconName = ACTIVE_SPRITE_TYPE;
	}
	
	public void DeSelect()
	{
		selected = false;
		IconName = NORMAL_SPRITE_TYPE;
	}
	
	public Property<string> IconNameProperty
	{
		get
		{
			return _privateIconNameProperty;
		}
	}
	
	public string IconName
	{
		get
		{
			return IconNameProperty.GetValue();
		}
		set
		{
			IconNameProperty.SetValue(value, false);
		}
	}
	
	public void Click ()
	{
		map.Select();
	}
}
