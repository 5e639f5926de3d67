namespace DRARITEC.Audio
{
    /// <summary>
    /// Должен совпадать со списком звуков в Master Audio
    /// Прежде чем вставить новый звук, найди максимальный: твой звук = n+1
    /// </summary>
    /// 
    public enum Sound
    {
        None=-1,
AlbumComplete=0,
AlbumPage=1,
ChestOpen=2,
Close=3,
RunMedium=4,
TreeFall=5
    };
}