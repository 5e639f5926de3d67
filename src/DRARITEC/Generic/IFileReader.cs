namespace DRARITEC.Generic
{
    // ResourceReader's interface; nothing reads files through it.
    public interface IFileReader
    {
    }
}
