namespace DRARITEC.UI
{
    // The "LoadingCircle" window shown while a purchase is under way.
    public class LoadingWindow : Window
    {
    }
}
