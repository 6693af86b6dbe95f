/*
 * Wraps the SDK rewarded ad for one unit, using the same load and show flags as the interstitial
 * wrapper. It adds a rewardEarned flag, which OnUserEarnedReward sets and which the close or
 * failed-show callback passes to AdClosedEvent.
 */
using UnityEngine;
using System;
using GoogleMobileAds.Api;
using MIVEFEN.Ads;
using MIVEFEN.Networking;

namespace MIVEFEN.Ads.Wrappers
{
	
	public class RewardedVideoWrapper
	{

		public event Action<string>	AdLoadSuccessEvent;
		public event Action<string, string>	AdLoadFailEvent;
		public event Action<string>	AdShowSuccessEvent;
		public event Action<string, bool>	AdClosedEvent;

		public RewardedAd placement;
		public string id;

		private bool initialized = false;
		private bool isLoading = false;
		private bool isLoaded = false;
		/// <summary>
		/// Cleared when a show starts, so each close reports only its own video's reward.
		/// </summary>
		private bool rewardEarned = false;

		private IBlockingQueue<Action> pendingActionQueue;

		public bool IsLoaded()
		{
			return (initialized) ? isLoaded : false;
		}

		public bool IsInitialized()
		{
			return initialized;
		}

		public bool IsLoading()
		{
			return isLoading;
		}

		public void Create(string id, IBlockingQueue<Action> pendingActionQueue)
		{
			if (!initialized)
			{
				this.id = id;
				placement = new RewardedAd (id);

				placement.OnAdLoaded += OnAdLoaded;
				placement.OnAdFailedToLoad += OnAdFailedToLoad;

				placement.OnAdOpening += OnAdOpening;
				placement.OnAdFailedToShow += OnAdFailedToShow;
				placement.OnUserEarnedReward += OnAdRewarded;

				placement.OnAdClosed += OnAdClosed;

				this.pendingActionQueue = pendingActionQueue;

				initialized = true;
			}
		}

		public void Load()
		{
			if (initialized && !isLoaded && !isLoading) {
				isLoading = true;
				// A plain request: unlike the other wrappers, it adds no test devices and no
				// content-rating extra.
				placement.LoadAd (new AdRequest.Builder ().Build ());
			}
		}

		public bool TryShow()
		{
			if (initialized && isLoaded && isLoading == false)
			{
				// Cleared here rather than on close, so the close event queued earlier still
				// carries the previous result.
				rewardEarned = false;
				placement.Show();

				return true;
			}

			return false;
		}

		#region callbacks

		private void OnAdLoaded(object sender, EventArgs e)
		{
			isLoading = false;
			isLoaded = true;

			if (AdLoadSuccessEvent != null)
			{
				pendingActionQueue.Enqueue(() => { AdLoadSuccessEvent(id); });
			}
		}

		private void OnAdFailedToLoad(object sender, AdErrorEventArgs e)
		{
			isLoading = false;
			isLoaded = false;

			if (AdLoadFailEvent != null)
			{
				string msg = ((e != null) ? e.Message : "nullmessage");
				pendingActionQueue.Enqueue(() => { AdLoadFailEvent(id, msg); });
			}
		}

		private void OnAdOpening(object sender, EventArgs e)
		{
			if (AdShowSuccessEvent != null)
			{
				pendingActionQueue.Enqueue(() => { AdShowSuccessEvent(id); });
			}
		}

		private void OnAdFailedToShow(object sender, AdErrorEventArgs e)
		{
			// A failed show is reported as a close with no reward, so the owner schedules a reload
			// and raises its dismissed and no-reward events. The SDK object is kept and is not
			// rebuilt here.
			rewardEarned = false;
			isLoaded = false;

			if (AdClosedEvent != null)
			{
				// The lambda reads the rewardEarned field when the queue is drained, not when the
				// action is queued.
				pendingActionQueue.Enqueue(() => { AdClosedEvent(id, rewardEarned); });
			}
		}

		private void OnAdRewarded(object sender, Reward e)
		{
			rewardEarned = true;
		}

		private void OnAdClosed(object sender, EventArgs e)
		{
			// The SDK RewardedAd is single use, so a new one is created for the next Load.
			isLoaded = false;
			// Clearing initialized lets Create build a new RewardedAd. rewardEarned survives until
			// the next TryShow, so the queued event still sees it.
			initialized = false;
			Create (id, pendingActionQueue);

			if (AdClosedEvent != null)
			{
				pendingActionQueue.Enqueue(() => { AdClosedEvent(id, rewardEarned); });
			}
		}

		#endregion // callbacks

	}

}
