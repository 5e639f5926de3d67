namespace DRARITEC.Animation
{
    // What an animation state does with its event as it is entered, plays, stops and is left.
    public interface IAnimationEvent
    {
        void Enter();
        void Play();
        void Stop();
        void Leave();
    }
}
