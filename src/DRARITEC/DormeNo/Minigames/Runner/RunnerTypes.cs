namespace DRARITEC.DormeNo.Minigames.Runner
{
    // Names are the runner characters' Animator bools.
    public enum TypeAnim
    {
        IsRun,
        IsJump,
        IsFall,
        IsLeft,
        IsRight,
        IsCrash
    }

    // The swipe a tutorial step asks for.
    public enum TypeStep
    {
        Left,
        Right,
        Up
    }

    // The side of the character that met an obstacle (positive Z is the left lane).
    public enum XCollisionType
    {
        None,
        LeftHit,
        RightHit
    }

    public enum YCollisionType
    {
        None,
        Bottom
    }

    public enum ZCollisionType
    {
        Front,
        Behind
    }

    public class CollisionType
    {
        public XCollisionType XType;
        public YCollisionType YType;
        public ZCollisionType ZType;
    }
}
