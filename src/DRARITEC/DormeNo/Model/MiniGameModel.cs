/*
 * A mini-game's record: its type, its score (starting at -1) and its chest step.
 */
namespace DRARITEC.DormeNo.Model
{
    public class MiniGameModel
    {
        public MiniGame MiniGameType;
        public int Score = -1;
        public int ChestStep;
    }
}
