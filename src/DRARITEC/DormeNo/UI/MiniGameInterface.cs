using DRARITEC.UI;

namespace DRARITEC.DormeNo.UI
{
    // The interface over a mini-game scene (the "MinigameInterface" prefab of the UI bundle).
    public class MiniGameInterface : Interface
    {
    }
}
