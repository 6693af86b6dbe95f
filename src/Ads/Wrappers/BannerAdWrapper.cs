/*
 * Wraps one SDK BannerView and tracks whether it is initialized, loading, loaded and visible. Each
 * request is built from the AdHelper test-mode and content-rating settings. SDK callbacks update
 * the flags at once and hand the public events to the shared queue, so subscribers run when the
 * owner drains it.
 */
using UnityEngine;
using System;
using GoogleMobileAds.Api;
using MIVEFEN.Ads;
using MIVEFEN.Networking;

namespace MIVEFEN.Ads.Wrappers
{
	public class BannerAdWrapper
	{
		public event Action<string> LoadSuccessEvent;
		public event Action<string, string> LoadFailEvent;
		public event Action<string> ClosedEvent;

		public BannerView placement;
		public string id;

		private bool initialized = false;
		private bool isLoading = false;
		private bool isLoaded = false;
		private bool visible = true;

		private IBlockingQueue<Action> pendingActionQueue;

		public bool IsInitialized()
		{
			return initialized;
		}

		public void Create(string id, Vector2 size, BannerPosition pos, IBlockingQueue<Action> pendingActionQueue)
		{
			// Create works once per wrapper and later calls are ignored, so replacing a banner
			// needs a new wrapper, as DestroyBanner does.
			if (!initialized) {
				this.id = id;
				// Casts the enum by its numeric value, so the BannerPosition members must line up
				// with those of AdPosition.
				placement = new BannerView (id, new AdSize ((int)size.x, (int)size.y), (AdPosition)pos);

				placement.OnAdLoaded += OnAdLoaded;
				placement.OnAdFailedToLoad += OnAdFailedToLoad;
				placement.OnAdClosed += OnAdClosed;

				this.pendingActionQueue = pendingActionQueue;

				initialized = true;
			}
		}

		public bool IsLoading()
		{
			return (initialized) ? isLoading : false;
		}

		public bool IsLoaded()
		{
			return (initialized) ? isLoaded : false;
		}

		public bool IsVisible()
		{
			return initialized && visible;
		}

		public void SetVisibility(bool visible)
		{
			// Before Create this does nothing, and the stored visible flag stays as it was.
			if (!initialized) {
				return;
			}

			if (visible) {
				placement.Show ();
			} else {
				placement.Hide ();
			}
			this.visible = visible;
		}

		public void Load()
		{
			// isLoaded is never cleared in this wrapper, so after one successful load, later Load
			// calls send no request.
			if (initialized && !IsLoaded() && !IsLoading())
			{
				isLoading = true;

				AdRequest.Builder aBuilder = new AdRequest.Builder ();

				if (AdHelper.testModeEnabled) {
					foreach (var device in AdHelper.testDevices) {
						aBuilder.AddTestDevice (device);
					}
				}

				AdRequest adRequest;
				// For example, PG adds max_ad_content_rating=PG. The getter reads PlayerPrefs on
				// each access.
				if (AdHelper.AdContentFilteringVal != AdHelper.AdContentFiltering.None) {
					string strMaxContent = AdHelper.AdContentFilteringVal.ToString ().ToUpper ();
					adRequest = aBuilder.AddExtra ("max_ad_content_rating", strMaxContent).Build ();
				} else {
					adRequest = aBuilder.Build ();
				}

				placement.LoadAd (adRequest);
			}
		}

		private void OnAdClosed(object sender, EventArgs e)
		{
			if (ClosedEvent != null)
			{
				pendingActionQueue.Enqueue(() => { ClosedEvent(id); });
			}
		}

		private void OnAdLoaded(object sender, EventArgs e)
		{
			isLoading = false;
			isLoaded = true;

			if (LoadSuccessEvent != null)
			{
				pendingActionQueue.Enqueue(() => { LoadSuccessEvent(id); });
			}
		}

		private void OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
		{
			// isLoaded is left as it was on failure.
			isLoading = false;

			if (LoadFailEvent != null)
			{
				string msg = ((e != null) ? e.Message : "nullmessage");
				pendingActionQueue.Enqueue(() => { LoadFailEvent(id, msg); });
			}
		}
	}

}
