/*
 * A thin scene-level facade over the injected NormeNoSystem: Init sets that system up and marks
 * this manager ready, and later show requests are passed straight through.
 */
using DRARITEC.Banner;
using DRARITEC.Config;
using DRARITEC.DormeNo;
using DRARITEC.DormeNo.UI;
using DRARITEC.Statistics;
using DRARITEC.UI;
using NormeNo;
using Newtonsoft.Json;
using System;
using UnityDI;
using UnityDI.SceneObjectBinding;
using UnityEngine;
using Random = UnityEngine.Random;

namespace DRARITEC.Banner
{
	public class BannerManager : SceneObject
	{
		[Dependency]
		public NormeNoSystem BannerSystem { private get; set; }

		public bool Inited { get; set; }

		public void Init()
		{
			BannerSystem.Init();
			// This is set only after BannerSystem.Init returns, so callers can check Inited before
			// they ask for a banner.
			Inited = true;
		}

		public void ShowBannerIfPossible()
		{
			BannerSystem.ShowBannerIfPossible();
		}
	}
}
