/*
 * Checks that AdHelper keeps its settings in PlayerPrefs with fallbacks for missing or unknown
 * values. It also checks that its device answers follow the network and the screen.
 */
using System.Net.NetworkInformation;
using MIVEFEN.Ads;
using UnityEngine;
using Xunit;

namespace MIVEFEN.Tests
{
	public class AdHelperTests
	{
		// 8. ad settings kept in PlayerPrefs

		[Fact]
		public void Settings_AreKeptInPlayerPrefs()
		{
			// The setters write PlayerPrefs, as the stored "heyzap" string shows, and the getters
			// read the same values back.
			AdHelper.MediationSrc = AdHelper.MediationSource.heyzap;
			AdHelper.AdContentFilteringVal = AdHelper.AdContentFiltering.MA;
			AdHelper.AppVersionNoAds = new[] { 3, 5 };

			Assert.Equal("heyzap", PlayerPrefs.GetString("mediationSource"));
			Assert.Equal(AdHelper.MediationSource.heyzap, AdHelper.MediationSrc);
			Assert.Equal(AdHelper.AdContentFiltering.MA, AdHelper.AdContentFilteringVal);
			Assert.Equal(new[] { 3, 5 }, AdHelper.AppVersionNoAds);
		}

		[Fact]
		public void Settings_FallBackWhenTheStoredValueIsMissingOrUnknown()
		{
			PlayerPrefs.DeleteKey("mediationSource");
			Assert.Equal(AdHelper.MediationSource.adMob, AdHelper.MediationSrc);

			AdHelper.AdContentFilteringVal = AdHelper.AdContentFiltering.T;
			// With an unparseable stored rating, the test expects the getter to keep answering T.
			PlayerPrefs.SetString("adContentFiltering", "unknown");
			Assert.Equal(AdHelper.AdContentFiltering.T, AdHelper.AdContentFilteringVal);

			// Setting null removes the key instead of storing a value.
			AdHelper.AppVersionNoAds = null;
			Assert.False(PlayerPrefs.HasKey("appVersionNoAds"));
			Assert.Null(AdHelper.AppVersionNoAds);
			AdHelper.AdContentFilteringVal = AdHelper.AdContentFiltering.None;
		}

		// 9. device checks

		[Fact]
		public void DeviceChecks_AnswerFromTheNetworkAndTheScreen()
		{
			Screen.width = 1080;
			Screen.height = 1920;
			Screen.dpi = 420f;

			Assert.Equal(NetworkInterface.GetIsNetworkAvailable(), AdHelper.IsConnected());
			// The diagonal is about 2203 px, so at 420 dpi the screen is 5.245 inches, 5.25 to two
			// places, and too small for a tablet.
			Assert.Equal(5.25f, AdHelper.GetScreenInchSize(), 2);
			Assert.False(AdHelper.IsTablet());
		}

		[Fact]
		public void GetScreenInchSize_Takes170DpiWhenTheScreenReportsNone()
		{
			Screen.width = 1080;
			Screen.height = 1920;
			Screen.dpi = 0f;

			// With no dpi, 170 is expected: 2203 / 170 is about 12.96 inches.
			Assert.Equal(12.96f, AdHelper.GetScreenInchSize(), 2);
		}

		/// <summary>
		/// 1536 by 2048 at 264 dpi is 2560 / 264, about 9.7 inches, and 1536 wide. 600 by 1024 at
		/// 100 dpi is about 11.9 inches, but only 600 wide.
		/// </summary>
		[Theory]
		[InlineData(1536, 2048, 264f, true)]
		[InlineData(600, 1024, 100f, false)]
		public void IsTablet_NeedsOverSixInchesAndOver728PixelsWide(int width, int height, float dpi, bool tablet)
		{
			Screen.width = width;
			Screen.height = height;
			Screen.dpi = dpi;

			Assert.Equal(tablet, AdHelper.IsTablet());
		}
	}
}
