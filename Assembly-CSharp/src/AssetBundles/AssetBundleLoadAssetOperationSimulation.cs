/*
 * Presents an already-available object as a finished load operation: done at full progress, no
 * error, and no further updates needed.
 */
using UnityEngine;
using System;

namespace AssetBundles
{
	public class AssetBundleLoadAssetOperationSimulation : AssetBundleLoadAssetOperation
	{
		private UnityEngine.Object m_SimulatedObject;

		public AssetBundleLoadAssetOperationSimulation (UnityEngine.Object simulatedObject)
		{
			m_SimulatedObject = simulatedObject;
		}

		public override T GetAsset<T>()
		{
			// Uses as, so a wrong requested type yields null rather than throwing.
			return m_SimulatedObject as T;
		}

		public override bool Update()
		{
			return false;
		}

		public override bool IsDone()
		{
			return true;
		}

		public override float Progress()
		{
			return 1f;
		}

		public override string Error()
		{
			return null;
		}
	}
}
