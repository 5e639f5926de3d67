using System;
using UnityEngine;

namespace DRARITEC.AppodealAds
{
	// The game's wrapper around the ads SDK: starts it once and reports the close of a shown video.
	public class AppodealWrapper
	{
		public event Action BannerClosed;

		public void Init(bool testing)
		{
			if (AdsSdk.Initialized)
				return;
			Debug.Log("[Ads] Initializing, testing: " + testing);
			AdsSdk.VideoClosed += () => BannerClosed?.Invoke();
			AdsSdk.Initialize();
		}

		public bool ShowVideo()
		{
			return AdsSdk.ShowVideo();
		}
	}
}
