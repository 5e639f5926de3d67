/*
 * Plain data record pairing a Comics value with an IsShow flag.
 */
using Newtonsoft.Json;

namespace DRARITEC.DormeNo.Model
{
    public class ComicsModel
    {
        public Comics ComicsType;
        public bool IsShow;
    }
}
