/*
 * Carries ten string parameters, Param01 through Param10, each starting as an empty string so none
 * reads as null unless a caller sets null.
 */
namespace MelviRix.Test.Script
{
    public class ParamData
    {
        public string Param01 { get; set; } = "";

        public string Param02 { get; set; } = "";

        public string Param03 { get; set; } = "";

        public string Param04 { get; set; } = "";

        public string Param05 { get; set; } = "";

        public string Param06 { get; set; } = "";

        public string Param07 { get; set; } = "";

        public string Param08 { get; set; } = "";

        public string Param09 { get; set; } = "";

        public string Param10 { get; set; } = "";

    }
}
