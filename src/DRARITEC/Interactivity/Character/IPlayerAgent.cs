namespace DRARITEC.Interactivity.Character
{
    // A character the player steers; PlayerAgent is the one implementation.
    public interface IPlayerAgent
    {
    }
}
