using System;
using System.Collections.Generic;
using System.Reflection;
using GoogleMobileAds.Api;
using MIVEFEN.Ads;
using MIVEFEN.Ads.Internal;
using UnityEngine;
using Xunit;

// The manager, its placements and its events are static for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MIVEFEN.Tests
{
	/// <summary>
	/// Plays the game's part for one test: a new ad layer, and the public ad events it raises, by
	/// name ("onInterstitialReceivedEvent" as "InterstitialReceived"), in order.
	/// </summary>
	internal sealed class Game : IDisposable
	{
		public const string AppId = "ca-app-pub-1234567890~1111111111";
		public const string Unit = "ca-app-pub-1234567890/2222222222";

		public readonly AdMobWrapper ads;
		public readonly List<string> events = new List<string>();
		private readonly List<KeyValuePair<EventInfo, Delegate>> handlers = new List<KeyValuePair<EventInfo, Delegate>>();

		public static AdMobManager Manager
		{
			get { return AdMobManager.Instance; }
		}

		public Game(bool suppressEntry = false, bool suppressEarlyIngame = false)
		{
			// What an earlier test left queued reaches its placements, and what it left scheduled
			// runs out on ids that load; then a new manager starts with no initial requests made.
			Frame();
			Manager.Init(AppId, Unit, Unit, Unit, Unit, Unit);
			Engine.Run(11f);
			AdMobManager.Create();

			ads = new AdMobWrapper { suppressEntry = suppressEntry, suppressEarlyIngame = suppressEarlyIngame };
			foreach (EventInfo e in typeof(AdMobBase<AdMobManager>).GetEvents(BindingFlags.Public | BindingFlags.Static)) {
				string name = e.Name.Substring(2, e.Name.Length - 7);
				Action handler = () => events.Add(name);
				e.AddEventHandler(null, handler);
				handlers.Add(new KeyValuePair<EventInfo, Delegate>(e, handler));
			}
		}

		public static void Frame()
		{
			Engine.Run(Time.deltaTime);
		}

		public int Count(string name)
		{
			return events.FindAll(e => e == name).Count;
		}

		public void Dispose()
		{
			handlers.ForEach(h => h.Key.RemoveEventHandler(null, h.Value));
			AdHelper.testModeEnabled = false;
			AdHelper.AdContentFilteringVal = AdHelper.AdContentFiltering.None;
			RewardedAd.viewerWatchesToEnd = true;
		}
	}
}
