/*
 * Caches profile textures in memory behind a lazily created singleton, keyed either by numeric
 * user id or by the hash of a name. A request is answered from the cache when it can be. Otherwise
 * a download starts, and the result is stored if it is larger than 8 by 8 pixels. The callback
 * then gets the stored texture or null. Id photos come through a Graph request, and named photos
 * through a WWW download wrapped as an observable coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UniRx;
using UnityEngine;

public class FacebookPhotosRepository
{
	private static FacebookPhotosRepository _instance;
	private Dictionary<long?, Texture2D> _photos = new Dictionary<long?, Texture2D>();
	private Dictionary<long?, Texture2D> _namePhotos = new Dictionary<long?, Texture2D>();
	public static FacebookPhotosRepository Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new FacebookPhotosRepository();
			}
			return _instance;
		}
	}

	private FacebookPhotosRepository()
	{
	}

	public void TryGetPhoto(long? facebookId, Action<Texture2D> callback)
	{
		if (facebookId == null || facebookId.Value == 0L)
		{
			if (callback != null)
			{
				callback((Texture2D)null);
			}
		}
		else
		{
			Texture2D texture = null;
			if (_photos.TryGetValue(facebookId.Value, out texture))
			{
				if (callback != null)
				{
					callback(texture);
				}
			}
			else
			{
				// Two lookups for the same uncached id can both reach this point. The first good
				// response is cached, and later ones are handed that cached texture instead of
				// their own.
				Util.GetFBUserPhotoById(facebookId, delegate(IGraphResult respond)
				{
					if (string.IsNullOrEmpty(respond.Error))
					{
						Texture2D texture2D = respond.Texture;
						if (texture2D != null && texture2D.width > 8 && texture2D.height > 8)
						{
							if (!_photos.TryGetValue(facebookId.Value, out texture))
							{
								_photos.Add(facebookId.Value, texture = texture2D);
							}
						}
						else
						{
							_photos.TryGetValue(facebookId.Value, out texture);
						}
					}
					else
					{
						_photos.TryGetValue(facebookId.Value, out texture);
					}
					if (callback != null)
					{
						callback(texture);
					}
				});
			}
		}
	}

	public void LoadNamedPhoto(string name, string fbPictureUrl, Action<Texture2D> callback)
	{
		if (string.IsNullOrEmpty(fbPictureUrl))
		{
			if (callback != null)
			{
				callback(null);
			}
			return;
		}
		Texture2D texture = null;
		// The cache is keyed by the name's hash, not the URL, so a new URL for a cached name still
		// returns the old texture. The name must not be null here.
		int key = name.GetHashCode();
		if (_namePhotos.TryGetValue(key, out texture))
		{
			if (callback != null)
			{
				callback(texture);
			}
		}
		else
		{
			Observable.FromCoroutine((System.IObserver<Texture2D> observer, CancellationToken cancellationToken) => LoadWWWTexture(fbPictureUrl, observer, cancellationToken)).Subscribe(delegate(Texture2D res_tex)
			{
				if (res_tex != null && res_tex.width > 8 && res_tex.height > 8)
				{
					if (!_namePhotos.ContainsKey(key))
					{
						_namePhotos.Add(key, texture = res_tex);
					}
				}
				else
				{
					_namePhotos.TryGetValue(key, out texture);
				}
				if (callback != null)
				{
					callback(texture);
				}
			});
		}
	}

	private IEnumerator LoadWWWTexture(string url, System.IObserver<Texture2D> observer, CancellationToken cancellationToken)
	{
		WWW www = new WWW(url);
		while (!www.isDone && !cancellationToken.IsCancellationRequested)
		{
			yield return null;
		}
		// A cancelled load emits nothing, so the subscriber's callback never runs. An error emits
		// null, which falls back to whatever is cached.
		if (cancellationToken.IsCancellationRequested)
		{
			yield break;
		}
		if (www.error != null)
		{
			observer.OnNext(null);
			observer.OnCompleted();
			yield break;
		}
		observer.OnNext(www.texture);
		observer.OnCompleted();
	}

	public void FillRepository(long[] ids)
	{
		if (ids == null || ids.Length == 0)
		{
			return;
		}
		for (int i = 0; i < ids.Length; i++)
		{
			long value = ids[i];
			// A null callback makes this a prefetch that only fills the cache. Zero ids are
			// skipped inside TryGetPhoto.
			TryGetPhoto(value, null);
		}
	}

	public void Destroy()
	{
		_photos.Clear();
		_photos = new Dictionary<long?, Texture2D>();
		_instance = null;
	}
}
