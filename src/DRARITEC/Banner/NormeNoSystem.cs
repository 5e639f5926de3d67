/*
 * Chooses which banner source to show and how often, and pauses and resumes the game around
 * banners. It pairs the injected IBannerSystem with the NormeNoMain singleton and alternates
 * between them for non-paying players. Paying players go only to NormeNoMain. A coroutine
 * downloads a JSON config that sets the minute intervals between banners and the delay before the
 * close button appears. It also opens the parental-control window, implementing IParentalControl,
 * and shows an alert when NormeNoMain reports no internet.
 */
using DRARITEC.DormeNo;
using DRARITEC.DormeNo.InAppPurchase;
using DRARITEC.DormeNo.UI;
using DRARITEC.Model;
using DRARITEC.Statistics;
using DRARITEC.TimeManagement;
using DRARITEC.UI;
using NormeNo;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityDI;
using UnityDI.SceneObjectBinding;
using UnityEngine;
using UnityUi.Localization;

namespace DRARITEC.Banner
{
	public class NormeNoSystem : SceneObject, IParentalControl
	{
		private const string Root = "https://cdn.example";

		[Dependency]
		public GameModel GameModel { get; set; }

		[Dependency]
		public BaseUiController UiController { private get; set; }

		[Dependency]
		public IBannerSystem AppodealBanner { private get; set; }

		[Dependency]
		public IInAppPurchases InAppPurchases { get; set; }

		public bool BannerVisible { get; private set; }

		public event Action Closed;
		public event Action AgeConfirmed;

		private string _bannerId;
		private int _bannerShowTime;

		/// <summary>
		/// The default is DateTime.MinValue, so the first call to ShowBannerIfPossible always
		/// passes the time check.
		/// </summary>
		private DateTime _nextShowTime;
		public static int ShowTimeBtnClose { get; private set; }
		/// <summary>
		/// Toggled on every show attempt that passes the timer. When true, the NormeNoMain source
		/// is tried instead of the injected IBannerSystem.
		/// </summary>
		private bool _isShowBanner;

		/// <summary>
		/// Both intervals stay at zero until the config has been parsed. Until then ResetTimer sets
		/// the next show time to now, so there is no waiting between banners.
		/// </summary>
		private TimeSpan _timeShowBanner;
		private TimeSpan _timeShowBannerPaid;

		public static bool AppPause = false;

		public void Init()
		{
			string bannerId = Localization.Get("ANDROID_BANNER_ID");
			// NormeNoMain.Instance is initialised only when a localized banner id exists, but its
			// events are subscribed below in either case.
			if (bannerId != null)
			{
				NormeNoMain.Instance.Init(bannerId, InAppPurchases.IsDonatPlayer());
			}

			AppodealBanner.Init();
			// Both banner sources report closing through the same handler, which resumes the game.
			AppodealBanner.Closed += OnBannerClosed;

			StartCoroutine(ConfigBannerSystem());

			NormeNoMain.Instance.BannerClosed += OnBannerClosed;
			NormeNoMain.Instance.BannerShown += OnBannerShown;
			NormeNoMain.Instance.InternetNotReachable += OnInternetNotReachable;
		}

		private IEnumerator ConfigBannerSystem()
		{
			string url = string.Format("{0}/{1}/{2}", Root, Application.bundleIdentifier, "banner_config_system.json");
			WWW www = new WWW(url);
			// The response is parsed even after an error is logged. A failed parse is caught below
			// and leaves the intervals unchanged.
			yield return www;

			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.LogWarning("[BannerSystem] Can't get banner config: " + www.error);
			}

			Debug.Log("[Banner] Config downloaded: " + www.text);

			try
			{
				//Parse config
				var jsonData = JsonConvert.DeserializeObject<Dictionary<string, object>>(www.text);
				// Each key is read in turn. If a later key is missing or is not an integer, the
				// values already assigned stay set and the rest keep their old values.
				_timeShowBanner = TimeSpan.FromMinutes(int.Parse(jsonData["show_banner"].ToString()));
				_timeShowBannerPaid = TimeSpan.FromMinutes(int.Parse(jsonData["show_banner_paid"].ToString()));
				ShowTimeBtnClose = int.Parse(jsonData["show_btn_close"].ToString());
			}
			catch (Exception ex)
			{
				Debug.LogWarning("Can't parse config: " + ex);
			}
		}

		public bool ShowBannerIfPossible()
		{
			// This is reset first, so every path, including the early timer skip, returns false
			// unless a source actually shows a banner.
			BannerVisible = false;

			if (!TimeToShow())
			{
				Debug.LogWarning(string.Format("[BannerSystem] Skip banner - show time not exceeded ({0})",
					_nextShowTime));

				// A skipped attempt leaves the timer untouched, so the next call is checked
				// against the same _nextShowTime.
				return BannerVisible;
			}

			// A non-paying player starts with the injected IBannerSystem (flag false → flag true),
			// then NormeNoMain on the next permitted call (flag true → false), and so on. For a
			// paying player the flag is forced true here, so only NormeNoMain is ever tried.
			if (!_isShowBanner)
			{
				if (!InAppPurchases.IsDonatPlayer())
				{
					BannerVisible = AppodealBanner.ShowBannerIfPossible();
				}
				else
				{
					_isShowBanner = true;
				}
			}

			if (_isShowBanner && !BannerVisible && CanShowBanner())
			{
				// NormeNoMain counts as having shown a banner when its call returns a non-null
				// result.
				BannerVisible = (NormeNoMain.Instance.ShowBannerIfPossible(this) != null);
			}

			_isShowBanner = !_isShowBanner;

			// The timer restarts after every attempt that passed the time check, whether or not a
			// banner appeared.
			ResetTimer();
			AppPause = BannerVisible;
			return BannerVisible;
		}

		private bool TimeToShow()
		{
			return DateTime.Now >= _nextShowTime;
		}

		private void ResetTimer()
		{
			Debug.Log("[BannerSystem] addTime: " + (InAppPurchases.IsDonatPlayer() ? _timeShowBannerPaid : _timeShowBanner));
			// The interval is chosen at reset time by the player's purchase status. With a
			// 5-minute show_banner value, a non-paying player's next attempt is allowed five
			// minutes from now.
			_nextShowTime = DateTime.Now + (InAppPurchases.IsDonatPlayer() ? _timeShowBannerPaid : _timeShowBanner);
			Debug.Log("[BannerSystem] nextShowTime: " + _nextShowTime);
		}

		public void ShowParentalControl()
		{
			var parWnd = UiController.OpenWindow("ParentControlWindow") as ParentControlWindow;
			// The cast assumes the window opened under that name is a ParentControlWindow.
			parWnd.Closed += ParentControlWndClosed;
		}

		private void ParentControlWndClosed(Window wnd)
		{
			var parWnd = wnd as ParentControlWindow;
			// AgeConfirmed is raised only when the closing window reports that the age was
			// confirmed.
			if (parWnd != null && parWnd.IsAgeConfirmed)
			{
				if (AgeConfirmed != null)
				{
					AgeConfirmed();
				}
			}
		}

		private void OnBannerClosed()
		{
			// Resumes the game that OnBannerShown paused and clears the static pause flag before
			// notifying listeners.
			GameModel.Play();
			BannerVisible = false;
			AppPause = false;
			if (Closed != null)
			{
				Closed();
			}
		}

		private void OnBannerShown(string bannerId)
		{
			_bannerId = bannerId;
			Debug.Log("BannerId: " + _bannerId);
			GameModel.Pause();
			// Records when the banner appeared, as a Unix timestamp.
			_bannerShowTime = DateTimeExtension.ToUnixTimestamp(DateTime.Now);
		}

		private void OnInternetNotReachable()
		{
			var alert = UiController.OpenWindow("Alert").GetComponent<Alert>();
			alert.Init(Localization.Get("MESSAGE_NO_INTERNET"));
		}

		private bool CanShowBanner()
		{
			if (NormeNoMain.Instance == null)
			{
				Debug.Log("NormeNoMain not initialized");
				return false;
			}

			return true;
		}
	}
}
