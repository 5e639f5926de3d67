namespace DRARITEC.DormeNo
{
    // Ids shared by quest data and the objects of the location scenes. Quest data and saved lines store
    // them as numbers: append new members, never reorder.
    public enum SceneInteractiveObjects
    {
        None,
        Ground,
        Tig,
        Leo,
        Yara,
        Mila,
        Kuba,
        FallTree,
        Pandiga,
        Water,
        Treasure,
        Berry,
        Stone1,
        Stone2,
        Stone3,
        Bell,
        Nest,
        Bridge,
        Crystal,
        Flower,
        Lantern,
        Campfire,
        PondZone,
        CaveZone,
        HillTopZone,
        CliffZone
    }

    public enum WorldInteractiveObjectTypes
    {
        None,
        Pond,
        Cave,
        HillTop,
        Cliff
    }
}
