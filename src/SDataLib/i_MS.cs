/*
 * Wraps a c_MS with an id of its own. id_from and id_to read and write the wrapped record. Adding
 * and deleting PMS entries goes through events, keyed by this wrapper's id, and returns -10 when
 * no handler is attached.
 */
using System;

namespace SData
{
    [Serializable]
    public class i_MS
    {
        /// <summary>
        /// A public setter, so the wrapped record can be replaced after construction.
        /// </summary>
        public c_MS _MS { get; set; }
        public int _id { get; set; }

        public i_MS(int id_ms, c_MS MS)
        {
            _MS = MS;
            _id = id_ms;
        }

        public int id
        {
            get
            {
                return _id;
            }
        }

        public int id_from
        {
            get
            {
                return _MS.id_from;
            }
            set
            {
                _MS.id_from = value;
            }
        }

        public int id_to
        {
            get
            {
                return _MS.id_to;
            }
            set
            {
                _MS.id_to = value;
            }
        }

        public delegate int eAdding_PMSDelegate(int ms_id, int type, int wwpms, float value);
        public event eAdding_PMSDelegate eAdding_PMS;
        public delegate int eDeleting_PMSDelegate(int ms_id, int pms_nom);
        public event eDeleting_PMSDelegate eDeleting_PMS;

        public int addPMS(int type)
        {
            int result = -10;
            if( eAdding_PMS != null)
                result = eAdding_PMS(_id, type, -1, 1234.567f);
            return result;
        }

        public int deletePMS(int pms_nom)
        {
            int result = -10;
            if (eDeleting_PMS != null)
                result = eDeleting_PMS(_id, pms_nom);
                return result;
        }

        public int addPMS(int type, int wwpms, float value)
        {
            int result = -10;
            if (eAdding_PMS != null)
                result = eAdding_PMS(_id, type, wwpms, value);
            return result;
        }
    }
}
