using DRARITEC.DormeNo;
using NormeNo;
using System;
using UnityEngine;

namespace DRARITEC.Banner
{
	//Use this to disable banner show
	public class FakeBannerSystem : IBannerSystem
	{
		public void Init()
		{
		}

		public event Action Closed;

		public bool BannerVisible => false;

		/// <summary>
		/// Always returns false and never raises Closed, so no banner is ever reported shown.
		/// </summary>
		public bool ShowBannerIfPossible()
		{
			return false;
		}
	}
}
