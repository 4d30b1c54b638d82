/*
 * Holds one point of an MS link: a type code, a wwpms value and a float value. Each value lives in
 * an underscored auto-property, and the lower-case property of the same name reads and writes that
 * store, so both spellings always agree.
 */
using System;

namespace SData
{
    [Serializable]
    public class c_PMS
    {
        public int _type { get; set; }
        public int _wwpms { get; set; }
        public float _value { get; set; }
        /// <summary>
        /// All three values are set here, and there is no parameterless constructor.
        /// </summary>
        public c_PMS(int type, int wwpms, float value)
        {
            _type = type;
            _wwpms = wwpms;
            _value = value;
        }

        public int type {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public int wwpms {
            get
            {
                return _wwpms;
            }
            set
            {
                _wwpms = value;
            }
        }

        public float value {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }
    }
}
