/*
 * A lazily created, shared cache of sprites loaded from Resources, grouped by the sheet path they
 * came from. Each sheet is loaded in full on its first request, and its sprites are then looked up
 * by exact name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpriteSheetRepository
{
	private static SpriteSheetRepository _instance;

	private readonly Dictionary<string, List<Sprite>> _sheets = new Dictionary<string, List<Sprite>>();

	public SpriteSheetRepository(){}

	public static SpriteSheetRepository Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new SpriteSheetRepository();
			}
			return _instance;
		}
	}

	public Sprite GetSpriteByName(string spriteName, string spriteSheet, bool isFolder = false, string assetBundle = "")
	{
		if (string.IsNullOrEmpty(spriteName) || string.IsNullOrEmpty(spriteSheet))
		{
			return null;
		}
		Sprite sprite = null;

		if (!_sheets.ContainsKey(spriteSheet))
		{
			var allSprites = Resources.LoadAll<Sprite>(spriteSheet);
			// An empty load is not cached, so a missing sheet is retried on every later request;
			// with isFolder set, a single sprite at that path is returned instead, and it is not
			// cached.
			if (allSprites.Length == 0)
			{
				if (!isFolder)
				{
					allSprites = Resources.LoadAll<Sprite>(spriteSheet);
				}
				else
				{
					return Resources.Load<Sprite>(spriteSheet);
				}
			}
			if (allSprites.Length > 0)
			{
				_sheets.Add(spriteSheet, allSprites.ToList());
				sprite = _sheets[spriteSheet].Find((s) => { return s.name.Equals(spriteName); });
			}
		}
		else
		{
			sprite = _sheets[spriteSheet].Find((s) => { return s.name.Equals(spriteName); });
		}
		return sprite;
	}

	public List<Sprite> GetAllSpritesFromSheet(string spriteSheet)
	{
		var result = new List<Sprite>();

		if (spriteSheet == string.Empty)
		{
			return result;
		}

		if (!_sheets.ContainsKey(spriteSheet))
		{
			var allSprites = Resources.LoadAll<Sprite>(spriteSheet);

			if (allSprites.Length == 0)
			{
				allSprites = Resources.LoadAll<Sprite>(spriteSheet);
			}

			if (allSprites.Length > 0)
			{
				result = allSprites.ToList();
				// The cached list itself is returned here and on later calls, so any change a
				// caller makes to it alters the cache.
				_sheets.Add(spriteSheet, result);
			}
		}
		else
		{
			result = _sheets[spriteSheet];
		}

		return result;
	}

	public void Clear()
	{
		_sheets.Clear();
		// Dropping the instance makes the next Instance read create a new repository; references
		// kept to the old one see an empty cache.
		_instance = null;
	}
}
