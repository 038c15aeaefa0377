/*
 * The constructor receives a network manager and a GC manager but stores neither, and Dispose does
 * nothing.
 */
using System;
using EZData;
using QuaneRel.Socials;
using Ninject;
using UnityClient;

namespace QuaneRel.Profiles.Friends
{
	public class FriendsProfileContext : IDisposable
	{
		public FriendsProfileContext(INetworkManager networkManager, GCManager gcManager)
		{

		}

		public void Dispose()
		{
		}
	}
}
