// Stand-in for the Google Mobile Ads Unity API (the ad service), which can't be had on these machines:
// only the members the ad layer calls. An ad loads when the app id and its ad unit id have AdMob's
// form; callbacks are raised at once, inside the call, and each load, show and destroy writes a
// console line.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GoogleMobileAds.Api
{
	public static class MobileAds
	{
		private static string appId;

		public static void Initialize(string appId)
		{
			MobileAds.appId = appId;
		}

		/// <summary>
		/// Null when an ad of this unit can load, else what was wrong.
		/// </summary>
		internal static string CheckIds(string adUnitId)
		{
			if (!Regex.IsMatch(appId ?? "", @"^ca-app-pub-\d+~\d+$")) {
				return "invalid app id '" + appId + "'";
			}
			if (!Regex.IsMatch(adUnitId ?? "", @"^ca-app-pub-\d+/\d+$")) {
				return "invalid ad unit id '" + adUnitId + "'";
			}
			return null;
		}
	}

	public class AdRequest
	{
		public readonly List<string> TestDevices = new List<string>();
		public readonly Dictionary<string, string> Extras = new Dictionary<string, string>();

		public class Builder
		{
			private readonly AdRequest request = new AdRequest();

			public Builder AddTestDevice(string deviceId)
			{
				request.TestDevices.Add(deviceId);
				return this;
			}

			public Builder AddExtra(string key, string value)
			{
				request.Extras[key] = value;
				return this;
			}

			public AdRequest Build()
			{
				return request;
			}
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	public class AdErrorEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	public class Reward : EventArgs
	{
	}

	public struct AdSize
	{
		public AdSize(int width, int height)
		{
		}
	}

	/// <summary>
	/// In BannerPosition's order.
	/// </summary>
	public enum AdPosition
	{
		Top,
		Bottom
	}

	/// <summary>
	/// What the ad formats share: a load against the ids, and the show of a loaded ad.
	/// </summary>
	public abstract class AdBase
	{
		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;

		protected readonly string adUnitId;
		protected bool loaded;
		/// <summary>
		/// An ad object is single use: once it opened or was destroyed, it loads no more.
		/// </summary>
		private bool used;

		protected AdBase(string adUnitId)
		{
			this.adUnitId = adUnitId;
		}

		public void LoadAd(AdRequest request)
		{
			List<string> extras = new List<string>();
			foreach (KeyValuePair<string, string> extra in request.Extras) {
				extras.Add(extra.Key + "=" + extra.Value);
			}
			string error = used ? "ad object already used" : MobileAds.CheckIds(adUnitId);
			Console.WriteLine("[ads] load " + adUnitId + ": " + request.TestDevices.Count + " test devices; extras: " + ((extras.Count > 0) ? string.Join(", ", extras) : "none") + "; " + (error ?? "loaded"));
			loaded = error == null;
			if (loaded) {
				OnAdLoaded?.Invoke(this, EventArgs.Empty);
			} else {
				FailedToLoad(error);
			}
		}

		protected abstract void FailedToLoad(string message);

		/// <summary>
		/// An ad shows once: it must load again before it shows again.
		/// </summary>
		protected void Open()
		{
			Console.WriteLine("[ads] show " + adUnitId);
			loaded = false;
			used = true;
			OnAdOpening?.Invoke(this, EventArgs.Empty);
		}

		protected void Close()
		{
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}

		public virtual void Destroy()
		{
			Console.WriteLine("[ads] destroy " + adUnitId);
			loaded = false;
			used = true;
		}
	}

	public class InterstitialAd : AdBase
	{
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

		public InterstitialAd(string adUnitId) : base(adUnitId)
		{
		}

		protected override void FailedToLoad(string message)
		{
			OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = message });
		}

		public void Show()
		{
			if (loaded) {
				Open();
				Close();
			}
		}
	}

	public class RewardedAd : AdBase
	{
		/// <summary>
		/// Whether the viewer watches a shown video to the end.
		/// </summary>
		public static bool viewerWatchesToEnd = true;

		public event EventHandler<AdErrorEventArgs> OnAdFailedToLoad;
		public event EventHandler<AdErrorEventArgs> OnAdFailedToShow;
		public event EventHandler<Reward> OnUserEarnedReward;

		public RewardedAd(string adUnitId) : base(adUnitId)
		{
		}

		protected override void FailedToLoad(string message)
		{
			OnAdFailedToLoad?.Invoke(this, new AdErrorEventArgs { Message = message });
		}

		public void Show()
		{
			if (!loaded) {
				OnAdFailedToShow?.Invoke(this, new AdErrorEventArgs { Message = "ad not loaded" });
				return;
			}
			Open();
			if (viewerWatchesToEnd) {
				OnUserEarnedReward?.Invoke(this, new Reward());
			}
			Close();
		}
	}

	/// <summary>
	/// Show and Hide set whether it is shown; it never closes by itself.
	/// </summary>
	public class BannerView : AdBase
	{
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

		public bool IsShown { get; private set; }

		public BannerView(string adUnitId, AdSize adSize, AdPosition position) : base(adUnitId)
		{
		}

		protected override void FailedToLoad(string message)
		{
			OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = message });
		}

		public void Show()
		{
			Console.WriteLine("[ads] show " + adUnitId);
			IsShown = true;
		}

		public void Hide()
		{
			IsShown = false;
		}

		public override void Destroy()
		{
			base.Destroy();
			Hide();
		}
	}
}
