/*
 * Lists the map music and ambient identifiers. clipNamesByType maps each enum's type name to its
 * member names and also holds a "Select type..." key with no names.
 */
using System.Collections.Generic;

public class MapSound
{
	public static readonly Dictionary<string, List<string>> clipNamesByType;

	static MapSound()
	{
		clipNamesByType = new Dictionary<string, List<string>>();
		clipNamesByType.Add("Select type...", new List<string>());
		clipNamesByType.Add(typeof(MapMusic).Name, new List<string>(System.Enum.GetNames(typeof(MapMusic))));
		clipNamesByType.Add(typeof(MapAmbient).Name, new List<string>(System.Enum.GetNames(typeof(MapAmbient))));
	}

	/// <summary>
	/// Identifiers of music
	/// </summary>
	public enum MapMusic
	{
		Music

	}

	/// <summary>
	/// Identifiers of ambient
	/// </summary>
	public enum MapAmbient
	{
		Ambient

	}

}
