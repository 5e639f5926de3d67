using System;
using UnityEngine;

namespace DRARITEC.UserInput
{
    // The gameplay screen's touch surface: screen positions of the finger.
    public interface IGameUiInput
    {
        event Action<Vector2> OnPressDown;
        event Action<Vector2> OnPressUp;
        // delta, position
        event Action<Vector2, Vector2> OnDrag;
    }
}
