/*
 * Serializable record of data common to an element. The constructor sets id and spec, starts the
 * first-exemplar id at -1 and zeroes kolAN and nomstm. The spec wrapper caps the text at 64
 * characters, but the constructor and _spec store the text unchanged.
 */
using System;
using System.Collections.Generic;

namespace SData
{
    [Serializable]
    public class c_Object_common
    {
        public int _id { get; set; }
        public string _spec { get; set; }
        public int _nomstm { get; set;}
        public int _id_of_first_examplar { get; set; }
        public float _kolAN { get; set; }

        public c_Object_common(int analog_id, string special_name)
        {
            _id = analog_id;
            // Stays -1 until assigned through id_of_first_examplar.
            _id_of_first_examplar = -1;
            _spec = special_name;
            _kolAN = 0.0f;
            _nomstm = 0;
        }

        public string spec
        {
            get
            {
                return _spec;
            }
            set
            {
                // Text shorter than 64 characters is kept as is. Longer text is cut to its first
                // 64, so 70 characters become 64, and exactly 64 goes through Remove(64)
                // unchanged.
                if (value.Length < 64) _spec = value;
                else _spec = value.Remove(64);
            }
        }

        public int id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public int id_of_first_examplar
        {
            get
            {
                return _id_of_first_examplar;
            }
            set
            {
                _id_of_first_examplar = value;
            }
        }

        public float kolAN
        {
            get
            {
                return _kolAN;
            }
            set
            {
                _kolAN = value;
            }
        }

        public int nomstm
        {
            get
            {
                return _nomstm;
            }
            set
            {
                _nomstm = value;
            }
        }
    }
}
