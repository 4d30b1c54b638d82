/*
 * Wraps a c_PMS with an id fixed at construction. type, value and wwpms read and write the wrapped
 * record, and id has no setter.
 */
using System;

namespace SData
{
    [Serializable]
    public class i_PMS {
        private c_PMS _PMS;
        private int _id;

        public i_PMS(int id_pms, c_PMS PMS){
            _PMS = PMS;
            _id = id_pms;
        }

        public int id{
            get{
                return _id;
            }
        }

        public int type {
            get
            {
                return _PMS.type;
            }
            set
            {
                _PMS.type = value;
            }
        }

        public float value {
            get
            {
                return _PMS.value;
            }
            set
            {
                _PMS.value = value;
            }
        }

        public int wwpms
        {
            get
            {
                return _PMS.wwpms;
            }
            set
            {
                _PMS.wwpms=value;
            }
        }
    }
}
