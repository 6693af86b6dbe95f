/*
 * Wraps the SDK interstitial for one ad unit. Load sends a request unless one is pending or an ad
 * is ready, and TryShow shows only a ready ad. Every close destroys the SDK object and builds a
 * new one with the same id and queue. Callbacks set the flags at once and pass the public events
 * through the shared queue.
 */
using UnityEngine;
using System;
using GoogleMobileAds.Api;
using MIVEFEN.Ads;
using MIVEFEN.Networking;

namespace MIVEFEN.Ads.Wrappers
{

	public class InterstitialAdWrapper
	{
		public event Action<string> AdLoadSuccessEvent;
		public event Action<string, string> AdLoadFailEvent;
		public event Action<string> AdShowSuccessEvent;
		public event Action<string> AdClosedEvent;

		public InterstitialAd placement;
		public string id;

		/// <summary>
		/// Set by the owner when this placement's ad is closed; this wrapper never reads it.
		/// </summary>
		public bool wasUsed;

		private bool initialized = false;
		private bool isLoading = false;
		private bool isLoaded = false;

		private IBlockingQueue<Action> pendingActionQueue;

		/// <summary>
		/// Unlike the banner and rewarded wrappers, IsLoading and IsLoaded here do not check
		/// initialized.
		/// </summary>
		public bool IsLoading()
		{
			return isLoading;
		}

		public bool IsInitialized()
		{
			return initialized;
		}

		public bool IsLoaded()
		{
			return isLoaded;
		}

		public void Create(string id, IBlockingQueue<Action> pendingActionQueue)
		{
			if (!initialized)
			{
				this.id = id;
				placement = new InterstitialAd (id);

				// Called when an ad request has successfully loaded.
				placement.OnAdLoaded += OnAdLoaded;

				// Called when an ad request failed to load.
				placement.OnAdFailedToLoad += OnAdFailedToLoad;

				// Called when an ad is shown.
				placement.OnAdOpening += OnAdOpening;

				// Called when the ad is closed.
				placement.OnAdClosed += OnAdClosed;

				this.pendingActionQueue = pendingActionQueue;

				initialized = true;
			}
		}

		public void Load()
		{
			if (initialized && !isLoaded && !isLoading)
			{
				isLoading = true;

				AdRequest.Builder aBuilder = new AdRequest.Builder();

				if (AdHelper.testModeEnabled) {
					foreach (string testDevice in AdHelper.testDevices) {
						aBuilder.AddTestDevice (testDevice);
					}
				}

				AdRequest adRequest;
				if (AdHelper.AdContentFilteringVal != AdHelper.AdContentFiltering.None) {
					string strMaxContent = AdHelper.AdContentFilteringVal.ToString ().ToUpper ();
					adRequest = aBuilder.AddExtra("max_ad_content_rating", strMaxContent).Build();
				} else {
					adRequest = aBuilder.Build();
				}

				placement.LoadAd(adRequest);
			}
		}

		public bool TryShow()
		{
			// After Show, isLoaded stays true until OnAdClosed clears it.
			if (initialized && isLoaded && isLoading == false)
			{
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

		private void OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
		{
			isLoading = false;
			isLoaded = false;

			if (AdLoadFailEvent != null)
			{
				// The message is read now, not when the queued action runs; null args give the
				// text nullmessage.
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

		private void OnAdClosed(object sender, EventArgs e)
		{
			// The SDK InterstitialAd is single use, so it is destroyed and a new one is created for
			// the next Load.
			isLoaded = false;
			placement.Destroy ();
			// initialized must be cleared first, or Create would return without building the new
			// object. The events and the queue stay, because they live on the wrapper rather than
			// on the SDK object.
			initialized = false;
			Create (id, pendingActionQueue);

			if (AdClosedEvent != null)
			{
				// The close event is queued after the new object exists, so a handler that calls
				// Load uses the new object.
				pendingActionQueue.Enqueue(() => { AdClosedEvent(id); });
			}
		}

		#endregion // callbacks
	}
}
