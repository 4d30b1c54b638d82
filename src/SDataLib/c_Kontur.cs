/*
 * Serializable record for a kontur entry. Each underscored auto-property is paired with a
 * plain-named wrapper over the same storage. The constructor fixes the group id, and the wrappers
 * add only two rules: metka is capped at 8 characters, and grkon_id is read-only. Assigning
 * through the underscored properties bypasses both rules.
 */
using System;
using System.Collections.Generic;

namespace SData
{
    [Serializable]
    public class c_Kontur
    {
        public int _id { get; set; }
        public string _name { get; set; }
        public string _metka { get; set; }
        public int _grkon_id { get; set; }
        public int _opkon_n_par { get; set; }
        public float _opkon_val_from { get; set; }
        public float _opkon_val_to { get; set; }
        public int _wwkon { get; set; }
        public bool _value_kontur { get; set; }
        public bool _value_savkon { get; set; }
        public bool _value_svkntr { get; set; }

        public c_Kontur(int grkon_id)
        {
            // The id stays -1 until assigned; the three bool flags keep their default of false.
            _id = -1;
            _name = "";
            _metka = "";
            _grkon_id = grkon_id;
            _opkon_n_par = 0;
            _opkon_val_from = 0f;
            _opkon_val_to = 0f;
            _wwkon = 0;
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

        public string name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public string metka
        {
            get
            {
                return _metka;
            }
            set
            {
                // Keeps at most the first 8 characters, so "ABCDEFGHIJ" is stored as "ABCDEFGH". A
                // null value throws, because Length is read first.
                if (value.Length > 8) _metka = value.Remove(8);
                else _metka = value;
            }
        }

        /// <summary>
        /// No setter here; the group id changes only through _grkon_id.
        /// </summary>
        public int grkon_id
        {
            get
            {
                return _grkon_id;
            }
        }

        public int opkon_n_par
        {
            get
            {
                return _opkon_n_par;
            }
            set
            {
                _opkon_n_par = value;
            }
        }

        public float opkon_val_from
        {
            get
            {
                return _opkon_val_from;
            }
            set
            {
                _opkon_val_from = value;
            }
        }

        public float opkon_val_to
        {
            get
            {
                return _opkon_val_to;
            }
            set
            {
                _opkon_val_to = value;
            }
        }

        public int wwkon
        {
            get
            {
                return _wwkon;
            }
            set
            {
                _wwkon = value;
            }
        }

        public bool value_kontur
        {
            get
            {
                return _value_kontur;
            }
            set
            {
                _value_kontur = value;
            }
        }

        public bool value_savkon
        {
            get
            {
                return _value_savkon;
            }
            set
            {
                _value_savkon = value;
            }
        }

        public bool value_svkntr
        {
            get
            {
                return _value_svkntr;
            }
            set
            {
                _value_svkntr = value;
            }
        }
    }
}
