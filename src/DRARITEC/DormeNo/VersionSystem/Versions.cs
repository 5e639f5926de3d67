/*
 * Both types are plain containers for deserialized version files; their constructors set an empty
 * dictionary, so a newly built object has an empty map instead of null.
 */
using System.Collections.Generic;

namespace DRARITEC.DormeNo.VersionSystem
{
    // Localization version file: {"VersionsData":{"<file name>":<version>}}.
    public class Versions
    {
        public Dictionary<string, int> VersionsData { get; set; }

        public Versions()
        {
            VersionsData = new Dictionary<string, int>();
        }
    }

    // Quest version file: {"Versions":{"<location>/<quest file>":<version>}}.
    public class QuestVersions
    {
        public Dictionary<string, int> Versions { get; set; }

        public QuestVersions()
        {
            Versions = new Dictionary<string, int>();
        }
    }
}
