/*
 * Extension that returns a GameObject's component of type T, adding one first if none exists.
 */
using UnityEngine;

namespace Utils
{
	public static class GameObjectExtensions {
		public static T GetOrAddComponent<T>(this GameObject gameObject) where T: Component {
			T component = gameObject.GetComponent<T>();

			if( component == null ) {
				component = gameObject.AddComponent<T>();
			}

			return component;
		}
	}
}
