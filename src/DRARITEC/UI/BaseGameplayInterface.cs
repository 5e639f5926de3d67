/*
 * Turns press and drag input from a child IGameUiInput into player movement. The direction is the
 * normalized offset of the touch from the screen centre, and releasing stops the player.
 * IsInputBlocked suppresses starting movement but not stopping it.
 */
using DRARITEC.Interactivity.Character;
using DRARITEC.UserInput;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DRARITEC.UI
{
    public class BaseGameplayInterface : Interface
    {
        private IGameUiInput _userInput;
        public virtual PlayerAgent PlayerAgent { get; set; }

        public bool IsInputBlocked { get; set; }

        public virtual void Start()
        {
            // Searches inactive children too; the handlers are attached once, here.
            _userInput = GetComponentInChildren<IGameUiInput>(true);
            _userInput.OnPressUp += InputOnPressUp;
            _userInput.OnPressDown += InputOnPressDown;
            _userInput.OnDrag += InputOnDrag;
        }

        private void InputOnDrag(Vector2 delta, Vector2 pos)
        {
            if (IsInputBlocked) return;
            if (PlayerAgent == null) return;
            // Uses integer division. On a 1920x1080 screen the centre is (960,540), so a touch at
            // (1460,540) gives direction (1,0).
            var center = new Vector2(Screen.width/2, Screen.height/2);
            var dir = (pos - center).normalized;
            PlayerAgent.MoveDirection(dir);
            PlayerAgent.Move(true);
        }

        private void InputOnPressDown(Vector2 pos)
        {
            if (IsInputBlocked) return;
            if (PlayerAgent == null) return;
            var center = new Vector2(Screen.width/2, Screen.height/2);
            var dir = (pos - center).normalized;
            PlayerAgent.MoveDirection(dir);
            PlayerAgent.Move(true);
        }

        private void InputOnPressUp(Vector2 pos)
        {
            if (PlayerAgent == null) return;
            PlayerAgent.Move(false);
        }
    }
}
