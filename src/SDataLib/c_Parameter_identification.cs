/*
 * Serializable parameter description with a name; type defaults to 1, comment to an empty string
 * and control to false.
 */
using System;

namespace SData
{
    [Serializable]
    public class c_Parameter_identification
    {
        public string name { get; set; }
        public int type { get; set; }
        public string comment { get; set; }
        public bool control { get; set; }

        public c_Parameter_identification(string name)
        {
            this.name = name;
            this.type = 1;
            this.comment = "";
            this.control = false;
        }
    }
}
