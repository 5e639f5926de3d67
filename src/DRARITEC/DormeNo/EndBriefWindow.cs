using DRARITEC.UI;

namespace DRARITEC.DormeNo
{
    // The briefing after a mini-game; the back button cancels it.
    public class EndBriefWindow : Window
    {
        public void Cancel()
        {
            Close();
        }
    }
}
