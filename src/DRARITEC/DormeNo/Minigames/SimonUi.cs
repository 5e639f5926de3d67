/*
 * Adds score and level increments to the two labels; either label may be left unassigned, and its
 * update is then skipped.
 */
using UnityEngine;

namespace DRARITEC.DormeNo.Minigames
{
    /// <summary>
    /// Simon controller view
    /// </summary>
    public class SimonUi : MonoBehaviour
    {
        public SimonScore Score;
        public SimonScore Level;

        public void IncScore(int score)
        {
            if (Score)
            {
                Score.Value += score;
            }
        }

        public void IncLevel()
        {
            if (Level)
            {
                Level.Value += 1;
            }
        }
    }
}
