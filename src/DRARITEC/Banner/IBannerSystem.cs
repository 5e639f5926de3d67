/*
 * Contract for showing a banner when allowed and reporting its close.
 */
using System;

namespace DRARITEC.Banner
{
	public interface IBannerSystem
	{
		event Action Closed;
		void Init();
		bool ShowBannerIfPossible();
	}
}
