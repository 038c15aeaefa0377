/*
 * Colors a hero object. It is configured with a Unity game object and set from a preset id and
 * class name.
 */
using UnityClient.Common;
using Uniject.Impl;

namespace UnityClient.Heroes.Views.Handlers
{
	public interface IColorHandler : IColorable
	{
		void Configure(UnityGameObject unityObj);
		void SetPreset(int id, string className);
	}
}
