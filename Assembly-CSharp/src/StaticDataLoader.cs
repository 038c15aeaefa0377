/*
 * Loads a text resource at the given path and deserializes its JSON into T.
 */
using UnityEngine;
using Newtonsoft.Json;
using static Common.Serialization;

public static class StaticDataLoader
{
	public static T Load<T>(string path)
	{
		var textData = (TextAsset) Resources.Load(path);
		T data = (T) Json.DeSerialize(textData.text, typeof(T));

		return data;
	}
}
