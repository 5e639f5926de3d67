namespace DRARITEC.Market
{
    public class MarketController
    {
        // True while the store's purchase dialog has the app paused; energy stays frozen meanwhile.
        public static bool AppPause;
    }
}
