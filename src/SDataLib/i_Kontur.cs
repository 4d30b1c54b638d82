/*
 * Display wrapper over a c_Kontur plus a group name. Every property except group_name reads and
 * writes the wrapped record, so edits here change the shared record. DisplayName sets the captions
 * that component-model grids and bindings show. Browsable(false) hides the group id, SAVKON,
 * SVKNTR and the three opkon fields from such views.
 */
using System;
using System.ComponentModel;

namespace SData
{
    [Serializable]
    public class i_Kontur
    {
        private c_Kontur _kontur;
        private string _group_name;
        public i_Kontur(c_Kontur kontur, string group_name)
        {
            _kontur = kontur;
            // The group name is a snapshot taken at construction; the wrapper never changes it.
            _group_name = group_name;
        }

        [DisplayName("ID")]
        public int id
        {
            get
            {
                return _kontur.id;
            }
            set
            {
                _kontur.id = value;
            }
        }

        [DisplayName("Значение")]
        public bool value_kontur
        {
            get
            {
                return _kontur.value_kontur;
            }
            set
            {
                _kontur.value_kontur = value;
            }
        }

        [DisplayName("Метка")]
        public string metka
        {
            get
            {
                return _kontur.metka;
            }
            set
            {
                // Goes through c_Kontur.metka, so values longer than 8 characters are truncated.
                _kontur.metka = value;
            }
        }

        [DisplayName("Имя")]
        public string name
        {
            get
            {
                return _kontur.name;
            }
            set
            {
                _kontur.name = value;
            }
        }

        [DisplayName("Идентификатор группы")]
        [Browsable(false)]
        public int group_id
        {
            get
            {
                // Read-only, because c_Kontur.grkon_id has no setter.
                return _kontur.grkon_id;
            }
        }

        [DisplayName("Имя группы")]
        public string group_name
        {
            get
            {
                return _group_name;
            }
        }

        [DisplayName("SAVKON")]
        [Browsable(false)]
        public bool value_savkon
        {
            get
            {
                return _kontur.value_savkon;
            }
            set
            {
                _kontur.value_savkon = value;
            }
        }

        [DisplayName("SVKNTR")]
        [Browsable(false)]
        public bool value_svkntr
        {
            get
            {
                return _kontur.value_svkntr;
            }
            set
            {
                _kontur.value_svkntr = value;
            }
        }

        [DisplayName("opkon_n_par")]
        [Browsable(false)]
        public int opkon_n_par
        {
            get
            {
                return _kontur.opkon_n_par;
            }
            set
            {
                _kontur.opkon_n_par = value;
            }
        }

        [DisplayName("opkon_val_from")]
        [Browsable(false)]
        public float opkon_val_from
        {
            get
            {
                return _kontur.opkon_val_from;
            }
            set
            {
                _kontur.opkon_val_from = value;
            }
        }

        [DisplayName("opkon_val_to")]
        [Browsable(false)]
        public float opkon_val_to
        {
            get
            {
                return _kontur.opkon_val_to;
            }
            set
            {
                _kontur.opkon_val_to = value;
            }
        }

        [DisplayName("Ссылка")]
        public int wwkon
        {
            get
            {
                return _kontur.wwkon;
            }
            set
            {
                _kontur.wwkon = value;
            }
        }

    }
}
