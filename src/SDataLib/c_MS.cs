/*
 * Serializable pair of from and to ids; id_from and id_to are wrappers that read and write the
 * same storage as _id_from and _id_to.
 */
using System;

namespace SData
{
    [Serializable]
    public class c_MS
    {
        public int _id_from { get; set; }
        public int _id_to { get; set; }
        public c_MS(int id_from, int id_to)
        {
            _id_from = id_from;
            _id_to = id_to;
        }

        public int id_from {
            get
            {
                return _id_from;
            }
            set
            {
                _id_from = value;
            }
        }

        public int id_to {
            get
            {
                return _id_to;
            }
            set
            {
                _id_to = value;
            }
        }
    }
}
