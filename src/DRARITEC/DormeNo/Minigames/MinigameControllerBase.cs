using UnityDI.SceneObjectBinding;

namespace DRARITEC.DormeNo.Minigames
{
    // What a mini-game's tutorial is handed: the controller that plays the game.
    public class MinigameControllerBase : SceneObject
    {
    }

    public interface IMinigameTutorialController
    {
        bool Active();

        bool CanDo();

        void Initialize(MinigameControllerBase controller);

        void PlayNextStep();
    }
}
