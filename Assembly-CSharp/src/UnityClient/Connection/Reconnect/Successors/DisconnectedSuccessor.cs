using System;
using UnityClient.Common;

namespace UnityClient.Connection.Reconnect.Successors
{
	/// <summary>
	/// Last step of the reconnect chain: reached when reconnecting failed; Restart starts the
	/// chain again from its Successor.
	/// </summary>
	public class DisconnectedSuccessor : ISuccessor
	{
		private ISuccessor _successor;

		public event Action OnActivated;

		public ISuccessor Successor
		{
			set { _successor = value; }
		}

		public void Start()
		{
			if (OnActivated != null)
			{
				OnActivated();
			}
		}

		public void Restart()
		{
			_successor.Start();
		}
	}
}
