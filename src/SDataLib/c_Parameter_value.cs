/*
 * Serializable parameter value with current and saved float and text forms plus added, modified
 * and deleted flags. All flags start false, and id_wwpar starts at -1.
 */
using System;

namespace SData{
    [Serializable]
    public class c_Parameter_value{
        public int id_par_iden { get; set; }
        public int type { get; set; }
        public int id_wwpar { get; set; }
        public float value_f { get; set; }
        public float value_f_sav { get; set; }
        public string value_t { get; set; }
        public string value_t_sav { get; set; }
        public bool added { get; set; }
        public bool modified { get; set; }
        public bool deleted { get; set; }

        public c_Parameter_value(int id_par_iden){
            this.id_par_iden = id_par_iden;
            type = 1;
            id_wwpar = -1;
            // Single.Parse uses the current culture. Where the comma is the decimal separator this
            // gives 1234.567; where the comma is a group separator it gives 1234567.
            value_f = Single.Parse("1234,567");
            value_f_sav = Single.Parse("1234,567");
            value_t = "";
            value_t_sav = "";
            added = false;
            modified = false;
            deleted = false;
        }
    }
}
