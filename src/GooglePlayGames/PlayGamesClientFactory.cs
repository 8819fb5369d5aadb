/*
 * In the editor this returns DummyClient, and everywhere else AndroidClient.
 */
using GooglePlayGames.BasicApi;
using GooglePlayGames.Android;
using UnityEngine;

namespace GooglePlayGames
{
	internal class PlayGamesClientFactory
	{
		internal static IPlayGamesClient GetPlatformPlayGamesClient()
		{
			if (Application.isEditor)
			{
				return new DummyClient();
			}
			else
			{
				return new AndroidClient();
			}
		}
	}
}
