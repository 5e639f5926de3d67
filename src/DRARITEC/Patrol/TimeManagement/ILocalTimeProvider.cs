namespace DRARITEC.Patrol.TimeManagement
{
    // LocalTimeProvider's interface; nothing asks for the clock through it.
    public interface ILocalTimeProvider
    {
    }
}
