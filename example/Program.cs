/*
 * Runs the ad layer from the command line the way a game would: it takes six ad ids and an
 * optional rating and test flag, then plays a scripted session. It subscribes a logger to the
 * manager's events and calls through IAdSetter. Between calls it advances simulated time with
 * Engine.Run, which gives the delayed loads and reloads their time to happen.
 */
using System;
using GoogleMobileAds.Api;
using MIVEFEN.Ads;
using MIVEFEN.Ads.Internal;
using UnityEngine;

namespace MIVEFEN.Example
{
	/// <summary>
	/// Plays a game's part through IAdSetter while the engine stand-in runs the frames.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			// All six ids are required. Without them it prints the usage line and exits with 1.
			if (args.Length < 6) {
				Console.WriteLine("usage: appId entryInterstitialId ingameInterstitialId rewardedVideoId bannerId nativeId [G|PG|T|MA] [test]");
				return 1;
			}

			// a phone's screen
			Screen.width = 1080;
			Screen.height = 1920;
			Screen.dpi = 420f;
			// A 1080 by 1920 screen has a diagonal of about 2203 px. At 420 dpi that is about 5.2
			// inches, which the tests treat as a phone.
			Console.WriteLine("connected: " + AdHelper.IsConnected() + ", screen: " + AdHelper.GetScreenInchSize().ToString("0.0") + " in, tablet: " + AdHelper.IsTablet());

			for (int i = 6; i < args.Length; i++) {
				if (args[i] == "test") {
					AdMobManager.Instance.SetTestMode(true);
				} else {
					// Case is ignored, so "pg" works. A word that is neither "test" nor a rating
					// name makes Enum.Parse throw.
					AdHelper.AdContentFilteringVal = (AdHelper.AdContentFiltering)Enum.Parse(typeof(AdHelper.AdContentFiltering), args[i], true);
				}
			}
			Console.WriteLine("content rating: " + AdHelper.AdContentFilteringVal + ", test mode: " + AdMobManager.Instance.IsTestMode());

			// Subscribed before Init, so the events of the first loads are not missed.
			AdMobManager.onInterstitialReceivedEvent += () => Log("interstitial received");
			AdMobManager.onInterstitialReceiveFailedEvent += () => Log("interstitial failed to load");
			AdMobManager.onInterstitialShownEvent += () => Log("interstitial shown");
			AdMobManager.onInterstitialDismissedEvent += () => Log("interstitial dismissed");
			AdMobManager.onRewardedVideoReceivedEvent += () => Log("rewarded video received");
			AdMobManager.onRewardedVideoReceiveFailedEvent += () => Log("rewarded video failed to load");
			AdMobManager.onRewardedVideoShownEvent += () => Log("rewarded video shown");
			AdMobManager.onRewardedVideoDismissedEvent += () => Log("rewarded video dismissed");
			AdMobManager.onRewardedVideoReceivedRewardEvent += () => Log("rewarded");
			AdMobManager.onRewardedVideoFailedReceiveRewardEvent += () => Log("not rewarded");
			AdMobManager.onBannerReceivedEvent += () => Log("banner received");
			AdMobManager.onBannerReceiveFailedEvent += () => Log("banner failed to load");
			AdMobManager.onBannerHideEvent += () => Log("banner hidden");

			IAdSetter ads = new AdMobWrapper();
			ads.Init(args[0], args[1], args[2], args[3], args[4], args[5]);
			ads.StartDelayedRequests();
			// Three simulated seconds are enough for the entry interstitial and the rewarded video
			// to load.
			Engine.Run(3f);
			Log("interstitial loaded: " + ads.IsInterstitialLoaded() + ", rewarded video loaded: " + ads.IsRewardedVideoLoaded());

			ads.ShowInterstitial();
			// The in-game interstitial reloads two seconds after a close, so it is ready when this
			// run ends.
			Engine.Run(3f);
			// the in-game one, loaded after the entry one closed
			ads.ShowInterstitial();
			ads.ShowRewardedVideo();
			Engine.Run(3f);
			// this time the viewer leaves before the end
			RewardedAd.viewerWatchesToEnd = false;
			ads.ShowRewardedVideo();
			Engine.Run(3f);

			ads.LoadBanner();
			// Eleven seconds covers one repeat request after a failed banner load, since failures
			// are retried after ten.
			Engine.Run(11f);
			ads.HideBanner();
			Engine.Run(1f);
			ads.DestroyBanner();
			Engine.Run(1f);
			Engine.Quit();
			return 0;
		}

		private static void Log(string line)
		{
			// Time.time moves only inside Engine.Run, in steps of 1/64 s, so the stamp shows
			// simulated seconds.
			Console.WriteLine("[" + Time.time.ToString("0.00") + "s] " + line);
		}
	}
}
