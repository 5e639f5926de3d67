using System;

namespace DRARITEC.Banner
{
	public interface IBannerSystem
	{
		event Action Closed;
		bool BannerVisible { get; }
		void Init();
		bool ShowBannerIfPossible();
	}
}
