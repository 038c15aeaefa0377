/*
 * Platform hooks for the Play Games client: build a platform configuration and a token client,
 * fetch player stats through a callback, and set the gravity for popups.
 */
using System;
using GooglePlayGames.Native.PInvoke;

namespace GooglePlayGames
{
	internal interface IClientImpl
	{
		PlatformConfiguration CreatePlatformConfiguration(
			BasicApi.PlayGamesClientConfiguration clientConfig);

		TokenClient CreateTokenClient(bool reset);

		void GetPlayerStats(IntPtr apiClientPtr,
			Action<BasicApi.CommonStatusCodes, BasicApi.PlayerStats> callback);

		void SetGravityForPopups(IntPtr apiClient, BasicApi.Gravity gravity);
	}
}
