/*
 * Serializable holder for a formula string; formula and _formula read and write the same value.
 */
using System;

namespace SData
{
    [Serializable]
    public class c_Formula{
        public string _formula { get; set; }

        public c_Formula(string formula)
        {
            _formula = formula;
        }

        public string formula{
            get{
                return _formula;
            }
            set{
                _formula = value;
            }
        }
    }
}
