namespace DRARITEC.DormeNo
{
    // Quest data and serialized fields store these as numbers: append new members, never reorder.
    public enum CharacterType
    {
        Leo,
        Tig,
        Yara,
        Mila,
        Kuba
    }

    // Member names are the location scene names.
    public enum Locations
    {
        LOC_Glade,
        LOC_Forest,
        LOC_Cave2,
        LOC_Hills,
        LOC_Cliffs
    }

    // Member names are the mini-game scene names.
    public enum MiniGame
    {
        Empty,
        Catch_Leo,
        Catch_Mila,
        Memory_Leo,
        Memory_Yara,
        Runner_Tig,
        Runner_Yara,
        Labyrinth_Mila,
        Labyrinth_Leo,
        Simon_Mila,
        Simon_Tig
    }

    public enum Comics
    {
        Empty,
        Comics_Leo,
        Comics_Tig,
        Comics_Yara,
        Comics_Mila
    }

    // A portal is named by the location on its other side.
    public enum Portals
    {
        Glade,
        Forest,
        Cave,
        Hills,
        Cliffs
    }

    public enum Npcs
    {
        Leo,
        Tig,
        Yara,
        Mila,
        Kuba
    }

    public enum StickerPackTypes
    {
        Simple,
        Premium,
        Perdefined
    }

    public enum FromInAppChar
    {
        RelocationChar,
        SelectChar,
        OnLocationChar
    }

    // Character members are spelled like CharacterType: BuyCharacter parses one from the other.
    public enum InAppType
    {
        All,
        Chest,
        Leo,
        Tig,
        Yara,
        Mila
    }

    // Member names are asset names in the "fx_graphics" bundle.
    public enum FxLocationNames
    {
        FX_Glade,
        FX_Forest,
        FX_Cave,
        FX_Hills,
        FX_Cliffs
    }
}
