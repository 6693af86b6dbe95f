/*
 * Drives the ad layer through AdMobWrapper in simulated time and checks, from the order of the
 * raised events, when each placement loads, shows, reloads and retries. Each test builds a Game,
 * which settles and recreates the shared manager and records the events; disposing it unsubscribes
 * and resets the shared flags. Events reach the list only during a frame, so tests call Game.Frame
 * before checking them.
 */
using System;
using System.IO;
using GoogleMobileAds.Api;
using MIVEFEN.Ads;
using MIVEFEN.Ads.Internal;
using UnityEngine;
using Xunit;

namespace MIVEFEN.Tests
{
	public class AdLayerTests
	{
		/// <summary>
		/// Ids in AdMob's form, which the SDK loads. Any other string, such as "bad", fails to
		/// load.
		/// </summary>
		private const string AppId = Game.AppId;
		private const string Unit = Game.Unit;

		// 1. start

		[Fact]
		public void Init_StartsTheAdServiceOnOneManager_AndEmptyIdsLeavePlacementsOff()
		{
			using (Game game = new Game()) {
				AdMobManager manager = AdMobManager.Instance;
				IAdSetter ads = game.ads;
				// A second wrapper must reuse the one manager, and the implicit bool checks that
				// this manager is not destroyed.
				new AdMobWrapper();
				Assert.Same(manager, AdMobManager.Instance);
				Assert.True(manager);

				// Only the rewarded unit is set, so ShowInterstitial finds nothing and no
				// interstitial event appears.
				ads.Init(AppId, "", "", Unit, "", "");
				ads.StartDelayedRequests();
				Engine.Run(4f);
				ads.ShowInterstitial();
				Engine.Run(1f);

				Assert.False(ads.IsInterstitialLoaded());
				Assert.True(ads.IsRewardedVideoLoaded());
				Assert.Equal(new[] { "RewardedVideoReceived" }, game.events);
			}
		}

		// 2. initial requests

		[Fact]
		public void StartDelayedRequests_LoadsEntryThenRewarded()
		{
			using (Game game = new Game()) {
				game.ads.Init(AppId, Unit, Unit, Unit, "", "");
				game.ads.StartDelayedRequests();
				Engine.Run(3f);

				Assert.True(game.ads.IsInterstitialLoaded());
				Assert.True(game.ads.IsRewardedVideoLoaded());
				// The entry interstitial is requested before the rewarded video, and both load
				// within three seconds.
				Assert.Equal(new[] { "InterstitialReceived", "RewardedVideoReceived" }, game.events);
			}
		}

		/// <summary>
		/// With entry suppressed, the rewarded video loads first and the in-game interstitial
		/// follows within six seconds. If the early in-game one is suppressed as well, no
		/// interstitial loads.
		/// </summary>
		[Theory]
		[InlineData(true, false, new[] { "RewardedVideoReceived", "InterstitialReceived" })]
		[InlineData(true, true, new[] { "RewardedVideoReceived" })]
		public void StartDelayedRequests_LoadsTheInGameInterstitialOnlyWhenEntryIsSuppressedAndEarlyInGameIsNot(bool suppressEntry, bool suppressEarlyIngame, string[] expected)
		{
			using (Game game = new Game(suppressEntry, suppressEarlyIngame)) {
				game.ads.Init(AppId, Unit, Unit, Unit, "", "");
				game.ads.StartDelayedRequests();
				Engine.Run(6f);

				Assert.Equal(expected, game.events);
			}
		}

		[Fact]
		public void StartDelayedRequests_OnlyTheFirstCallCounts()
		{
			using (Game game = new Game()) {
				// With no in-game unit, nothing refills the interstitial once the entry ad is
				// shown. A repeated StartDelayedRequests must not request the entry ad again.
				game.ads.Init(AppId, Unit, "", Unit, "", "");
				game.ads.StartDelayedRequests();
				Engine.Run(3f);
				game.ads.ShowInterstitial();
				game.ads.StartDelayedRequests();
				Engine.Run(6f);

				Assert.False(game.ads.IsInterstitialLoaded());
				Assert.Equal(1, game.Count("InterstitialReceived"));
			}
		}

		// 3. show an interstitial

		[Fact]
		public void ShowInterstitial_ShowsEntryThenInGame_AndReloadsInGameTwoSecondsAfterEachClose()
		{
			using (Game game = new Game()) {
				game.ads.Init(AppId, Unit, Unit, Unit, "", "");
				game.ads.StartDelayedRequests();
				Engine.Run(1f);
				game.ads.ShowInterstitial();
				Game.Frame();

				Assert.False(game.ads.IsInterstitialLoaded());
				// The ad shown at 1 s closes at once. The reload is absent 1.9 s later and present
				// by 2.1 s, and the in-game ad repeats this pattern.
				Engine.Run(1.9f);
				Assert.False(game.ads.IsInterstitialLoaded());
				Engine.Run(0.2f);
				Assert.True(game.ads.IsInterstitialLoaded());

				game.ads.ShowInterstitial();
				Game.Frame();
				Assert.False(game.ads.IsInterstitialLoaded());
				Engine.Run(2.1f);
				Assert.True(game.ads.IsInterstitialLoaded());
				Assert.Equal(new[] { "InterstitialReceived", "RewardedVideoReceived", "InterstitialShown", "InterstitialDismissed", "InterstitialReceived", "InterstitialShown", "InterstitialDismissed", "InterstitialReceived" }, game.events);
			}
		}

		[Fact]
		public void ShowInterstitial_DuringTheInitialRequests_ReloadsAfterSevenSeconds()
		{
			using (Game game = new Game()) {
				game.ads.Init(AppId, Unit, Unit, Unit, "", "");
				game.ads.StartDelayedRequests();
				// A show at 0.1 s, during the initial requests, pushes the reload to about seven
				// seconds: absent at 6.8 s and present by 7.1 s.
				Engine.Run(0.1f);
				game.ads.ShowInterstitial();
				Game.Frame();

				Engine.Run(6.8f);
				Assert.False(game.ads.IsInterstitialLoaded());
				Engine.Run(0.3f);
				Assert.True(game.ads.IsInterstitialLoaded());
			}
		}

		[Fact]
		public void MarkLoaderFinished_CachesTheInGameInterstitial_AndItsEventWaitsForUpdate()
		{
			using (Game game = new Game()) {
				game.ads.Init(AppId, "", Unit, "", "", "");
				// The in-game interstitial loads inside this call, but its received event is
				// raised only in the next frame.
				Game.Manager.MarkLoaderFinished();

				Assert.True(game.ads.IsInterstitialLoaded());
				Assert.Empty(game.events);
				Game.Frame();
				Assert.Equal(new[] { "InterstitialReceived" }, game.events);
			}
		}

		[Fact]
		public void ForceCacheInterstitial_WaitsForTheInitialRequests()
		{
			using (Game game = new Game()) {
				game.ads.Init(AppId, "", Unit, "", "", "");
				// Before StartDelayedRequests a forced cache does nothing. After it, the in-game
				// interstitial loads inside the call.
				game.ads.ForceCacheInterstitial();
				Assert.False(game.ads.IsInterstitialLoaded());

				game.ads.StartDelayedRequests();
				game.ads.ForceCacheInterstitial();
				Assert.True(game.ads.IsInterstitialLoaded());
			}
		}

		// 4. interstitial load failure

		[Fact]
		public void InterstitialLoadFailure_RequestsTheInGameOneAgainAfterTenSeconds()
		{
			using (Game game = new Game()) {
				// The bad entry unit fails at once. The in-game interstitial is requested about
				// ten seconds later: absent at 9.9 s, present by 10.2 s.
				game.ads.Init(AppId, "bad", Unit, Unit, "", "");
				game.ads.StartDelayedRequests();
				Engine.Run(0.1f);
				Assert.Equal(new[] { "InterstitialReceiveFailed" }, game.events);

				Engine.Run(9.8f);
				Assert.False(game.ads.IsInterstitialLoaded());
				Engine.Run(0.3f);
				Assert.True(game.ads.IsInterstitialLoaded());
				Assert.Equal(new[] { "InterstitialReceiveFailed", "RewardedVideoReceived", "InterstitialReceived" }, game.events);
			}
		}

		// 5. rewarded video

		[Fact]
		public void ShowRewardedVideo_RewardsOnlyAWatchedVideo_AndReloadsTwoSecondsAfterClose()
		{
			using (Game game = new Game()) {
				game.ads.Init(AppId, Unit, "", Unit, "", "");
				game.ads.StartDelayedRequests();
				Engine.Run(1f);
				// A video left before its end is dismissed without a reward, and it reloads two
				// seconds after the close.
				RewardedAd.viewerWatchesToEnd = false;
				game.ads.ShowRewardedVideo();
				Game.Frame();

				Engine.Run(1.9f);
				Assert.False(game.ads.IsRewardedVideoLoaded());
				Engine.Run(0.2f);
				Assert.True(game.ads.IsRewardedVideoLoaded());

				RewardedAd.viewerWatchesToEnd = true;
				game.ads.ShowRewardedVideo();
				Game.Frame();
				Assert.Equal(new[] { "InterstitialReceived", "RewardedVideoReceived", "RewardedVideoShown", "RewardedVideoDismissed", "RewardedVideoFailedReceiveReward", "RewardedVideoReceived", "RewardedVideoShown", "RewardedVideoDismissed", "RewardedVideoReceivedReward" }, game.events);
			}
		}

		[Fact]
		public void ShowRewardedVideo_LeftEarlyAfterAWatchedOne_IsNotRewarded()
		{
			using (Game game = new Game()) {
				game.ads.Init(AppId, "", "", Unit, "", "");
				game.ads.StartDelayedRequests();
				Engine.Run(3f);
				game.ads.ShowRewardedVideo();
				// Running 2.1 s lets the video reload. The first video's reward must not carry
				// over to the second one, which is left early.
				Engine.Run(2.1f);
				RewardedAd.viewerWatchesToEnd = false;
				game.ads.ShowRewardedVideo();
				Game.Frame();

				Assert.Equal(1, game.Count("RewardedVideoReceivedReward"));
				Assert.Equal("RewardedVideoFailedReceiveReward", game.events[game.events.Count - 1]);
			}
		}

		[Fact]
		public void RewardedVideoLoadFailure_IsRetriedAfterTenSeconds()
		{
			using (Game game = new Game()) {
				game.ads.Init(AppId, Unit, "", "bad", "", "");
				game.ads.StartDelayedRequests();
				// The first failure comes early and the retry ten seconds after it, so the second
				// failure lands between 10.4 and 10.7 s.
				Engine.Run(10.4f);
				Assert.Equal(1, game.Count("RewardedVideoReceiveFailed"));
				Engine.Run(0.3f);
				Assert.Equal(2, game.Count("RewardedVideoReceiveFailed"));
			}
		}

		// 6. banner: the banner is kept for the process until DestroyBanner, and a loaded one never
		// loads again, so its whole course is one test.

		[Fact]
		public void Banner_FailsAndIsRequestedAgainUntilDestroyed_ThenLoadsShowsHidesAndGoesWithDestroy()
		{
			using (Game game = new Game()) {
				// A bad app id makes each banner load fail, and the banner is requested again ten
				// seconds after each failure.
				game.ads.Init("bad", "", "", "", Unit, "");
				game.ads.LoadBanner();
				Game.Frame();
				Assert.False(Game.Manager.IsBannerLoaded());
				Assert.Equal(new[] { "BannerReceiveFailed" }, game.events);
				Engine.Run(9.9f);
				Assert.Single(game.events);
				Engine.Run(0.2f);
				Assert.Equal(new[] { "BannerReceiveFailed", "BannerReceiveFailed" }, game.events);

				game.ads.DestroyBanner();
				// Destroying the banner ends the retries: ten more seconds bring no event.
				Engine.Run(10.1f);
				Assert.Equal(2, game.events.Count);

				game.ads.Init(AppId, "", "", "", Unit, "");
				game.ads.LoadBanner();
				Game.Frame();
				Assert.True(Game.Manager.IsBannerLoaded());
				Assert.True(Game.Manager.IsBannerVisible());
				Assert.Equal(new[] { "BannerReceiveFailed", "BannerReceiveFailed", "BannerReceived" }, game.events);

				game.ads.HideBanner();
				Assert.False(Game.Manager.IsBannerVisible());
				Game.Manager.SetBannerVisibility(true);
				Assert.True(Game.Manager.IsBannerVisible());

				game.ads.DestroyBanner();
				Assert.False(Game.Manager.IsBannerLoaded());
				Assert.False(Game.Manager.IsBannerVisible());
				// A destroyed banner loads and shows again, which raises a second received event.
				game.ads.LoadBanner();
				Game.Frame();
				Assert.True(Game.Manager.IsBannerVisible());
				Assert.Equal(2, game.Count("BannerReceived"));
			}
		}

		// 11. shown events

		[Fact]
		public void ShownEvents_FireOncePerOpenedAd()
		{
			using (Game game = new Game()) {
				game.ads.Init(AppId, Unit, "", Unit, "", "");
				game.ads.StartDelayedRequests();
				Engine.Run(1f);
				game.ads.ShowInterstitial();
				game.ads.ShowRewardedVideo();
				// This ShowInterstitial finds no loaded ad, so only one interstitial and one
				// rewarded video open.
				game.ads.ShowInterstitial();
				Game.Frame();

				Assert.Equal(1, game.Count("InterstitialShown"));
				Assert.Equal(1, game.Count("RewardedVideoShown"));
			}
		}

		// 7. test mode and content rating

		[Fact]
		public void InterstitialRequests_CarryTestDevicesInTestMode_AndTheContentRating()
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			using (Game game = new Game()) {
				try {
					// The SDK writes each load to the console. The last line shows the test device
					// count and the rating extra.
					Console.SetOut(output);
					Game.Manager.SetTestMode(true);
					AdHelper.AdContentFilteringVal = AdHelper.AdContentFiltering.PG;
					game.ads.Init(AppId, "", Unit, "", "", "");
					Game.Manager.MarkLoaderFinished();

					Assert.True(Game.Manager.IsTestMode());
					Assert.EndsWith(": " + AdHelper.testDevices.Length + " test devices; extras: max_ad_content_rating=PG; loaded", output.ToString().Trim());

					Game.Frame();
					Game.Manager.SetTestMode(false);
					AdHelper.AdContentFilteringVal = AdHelper.AdContentFiltering.None;
					// With test mode off and the rating None, the request carries no test devices
					// and no extras.
					game.ads.Init(AppId, "", Unit, "", "", "");
					Game.Manager.MarkLoaderFinished();
					Assert.EndsWith(": 0 test devices; extras: none; loaded", output.ToString().Trim());
				} finally {
					// Restores the console even when an assertion throws.
					Console.SetOut(console);
				}
			}
		}
	}
}
