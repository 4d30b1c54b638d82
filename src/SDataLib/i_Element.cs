/*
 * Combines a tree-node record and a common-object record into one element and exposes their fields
 * as properties. Each tracking setter sets modified only when added is false and the new value
 * differs, so an element flagged as added never becomes modified. The three change flags are
 * stored on obj_tree. Work that needs the wider data set, such as parameters, formulas, konturs,
 * MS links, spec changes and exemplar lookups, goes through events. With no handler these methods
 * return -9 or -10, an empty list or null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SData
{
    [Serializable]
    [XmlRoot("i_Element", Namespace = "http://spm.example", IsNullable = false)]
    public class i_Element
    {
        /// <summary>
        /// The element's own id; id_analog comes from obj_tree.nran instead.
        /// </summary>
        public int _id { get; set; }
        public c_TreeStructObject obj_tree { get; set; }
        public c_Object_common obj_comm { get; set; }
        /// <summary>
        /// The constructor stores the given collections, and the getters return those same
        /// instances, so callers that change them change the element.
        /// </summary>
        public List<int> _AchildID { get; set; }
        public SParDictionary<string, int> _AparameterID { get; set; }
        public Dictionary<string, int> _Aformula { get; set; }
        public List<int> _Atsep { get; set; }

        public i_Element(int id, c_TreeStructObject tree_obj, c_Object_common comm_obj, List<int> AchildID, SParDictionary<string, int> AparameterID, Dictionary<string, int> Aformula, List<int> Atsep)
        {
            _id = id;
            obj_tree = tree_obj;
            obj_comm = comm_obj;
            _AchildID = AchildID;
            _AparameterID = AparameterID;
            _Aformula = Aformula;
            _Atsep = Atsep;
        }

        [XmlAttribute]
        public int id
        {
            get
            {
                return _id;
            }
        }

        public int id_first_exemplar
        {
            get
            {
                // Read from obj_comm.
                return obj_comm.id_of_first_examplar;
            }
        }

        public float kolAN
        {
            get
            {
                return obj_comm.kolAN;
            }
            set
            {
                // For example, with added false and kolAN at 2, setting 2 leaves modified
                // unchanged, while setting 3 sets it to true. The value is stored in either case.
                if ((!added) && (obj_comm.kolAN!=value)) modified = true;
                obj_comm.kolAN = value;
            }
        }

        public int id_analog
        {
            get
            {
                // Read from obj_tree.nran.
                return obj_tree.nran;
            }
        }
        public List<int> AchildID
        {
            get
            {
                return _AchildID;
            }
        }
        public SParDictionary<string, int> AparameterID
        {
            get
            {
                return _AparameterID;
            }
        }
        public Dictionary<string, int> Aformula
        {
            get
            {
                return _Aformula;
            }
        }
        public List<int> Atsep
        {
            get
            {
                return _Atsep;
            }
        }
        public int sled
        {
            get
            {
                return obj_tree.sled;
            }
            set
            {
                if ((!added) && (obj_tree.sled != value)) modified = true;
                obj_tree.sled = value;
            }
        }

        public int pred
        {
            get
            {
                return obj_tree.pred;
            }
            set
            {
                if ((!added) && (obj_tree.pred != value)) modified = true;
                obj_tree.pred = value;
            }
        }

        public int sppred
        {
            get
            {
                return obj_tree.sppred;
            }
            set
            {
                if ((!added) && (obj_tree.sppred != value)) modified = true;
                obj_tree.sppred = value;
            }
        }

        public int spsled
        {
            get
            {
                return obj_tree.spsled;
            }
            set
            {
                if ((!added) && (obj_tree.spsled != value)) modified = true;
                obj_tree.spsled = value;
            }
        }

        public int resh
        {
            get
            {
                return obj_tree.resh;
            }
            set
            {
                if ((!added) && (obj_tree.resh != value)) modified = true;
                obj_tree.resh = value;
            }
        }
        public int nomstm
        {
            get
            {
                return obj_comm.nomstm;
            }
            set
            {
                if ((!added) && (obj_comm.nomstm != value)) modified = true;
                obj_comm.nomstm = value;
                // The new value is stored before the handler runs. The handler receives
                // obj_comm.id, not this element's _id.
                if(eWantToChangeNomSTM!=null) eWantToChangeNomSTM(obj_comm.id,value);
            }
        }

        [XmlAttribute]
        public string name
        {
            get
            {
                return obj_tree.name;
            }
            set
            {
                if ((!added) && (obj_tree.name != value)) modified = true;
                obj_tree.name = value;
            }
        }

        public string spec
        {
            get
            {
                return obj_comm.spec;
            }
            set
            {
                if ((!added) && (obj_comm.spec != value)) modified = true;
                // The setter does not store the value itself; obj_comm is replaced by whatever the
                // handler returns. With no handler, spec keeps its old value even though modified
                // may already have been set.
                if (eWantToChangeSpec != null) obj_comm = eWantToChangeSpec(_id, value);
            }
        }

        public char type
        {
            get
            {
                return obj_tree.type;
            }
            set
            {
                if ((!added) && (obj_tree.type != value)) modified = true;
                obj_tree.type = value;
            }
        }

        public string metka
        {
            get
            {
                return obj_tree.metka;
            }
            set
            {
                if ((!added) && (obj_tree.metka != value)) modified = true;
                obj_tree.metka = value;
            }
        }

        public char telo
        {
            get
            {
                return obj_tree.telo;
            }
            set
            {
                if ((!added) && (obj_tree.telo != value)) modified = true;
                obj_tree.telo = value;
            }
        }

        public bool deleted
        {
            get
            {
                return obj_tree.deleted;
            }
            set
            {
                // Plain flag setters with no change tracking; all three flags are stored on
                // obj_tree.
                obj_tree.deleted = value;
            }
        }

        public bool modified
        {
            get
            {
                return obj_tree.modified;
            }
            set
            {
                obj_tree.modified = value;
            }
        }

        public bool added
        {
            get
            {
                return obj_tree.added;
            }
            set
            {
                obj_tree.added = value;
            }
        }

        /// <summary>
        /// Sets deleted, modified and added to the same value, so SetActions(false) clears all
        /// three.
        /// </summary>
        public void SetActions(bool done)
        {
            deleted = done;
            modified = done;
            added = done;
        }

        public delegate SData eWhantToGetSDataDelegate();
        public event eWhantToGetSDataDelegate eWantToGetSData;
        public SData GetSData()
        {
            // Returns whatever the handler returns, or null when none is attached.
            if (eWantToGetSData != null) return eWantToGetSData();
            else return null;
        }

        public delegate List<int> eWantToGetAllExemplarsIDsDelegate(int analog_elem_id);
        public event eWantToGetAllExemplarsIDsDelegate eWantToGetAllExemplarsIDs;
        public List<int> GetAllExemplarsIDs()
        {
            // Passes obj_comm.id to the handler. Without a handler the result is an empty list.
            if (eWantToGetAllExemplarsIDs != null) return eWantToGetAllExemplarsIDs(obj_comm.id);
            else return new List<int>();
        }

        public delegate c_Object_common eWantToChangeSpecDelegate(int exemplar_elem_id, string new_spec);
        public event eWantToChangeSpecDelegate eWantToChangeSpec;

        public delegate void eWantToChangeNomSTMDelegate(int analog_elem_id, int nomstm);
        public event eWantToChangeNomSTMDelegate eWantToChangeNomSTM;

        public delegate int eAdding_ParDelegate(int elem_id, string p_name, string p_value, int p_type, string p_comment, int p_wwpar, bool p_control, bool sameDefault);
        public event eAdding_ParDelegate eAdding_Par;

        public delegate int eDeleting_ParDelegate(int elem_exemplar_id, int par_id, bool force_link);
        public event eDeleting_ParDelegate eDeleting_Par;

        public delegate int eAdding_ForDelegate(int elem_id, string formula);
        public event eAdding_ForDelegate eAdding_For;

        public delegate int eDeleting_ForDelegate(int formula_id);
        public event eDeleting_ForDelegate eDeleting_For;

        public delegate void eAdding_KonturDelegate(int ElemID, string metka, string name, string group_name, bool value_kontur, bool value_savkon, bool value_svkntr);
        public event eAdding_KonturDelegate eAdding_Kontur;

        public delegate int eAdding_MSDelegate(int ElemID, int id_from, int id_to);
        public event eAdding_MSDelegate eAdding_MS;

        public int addPar(string p_name, string p_value, int p_type, string p_comment, int p_wwpar, bool p_control)
        {
            // Same as the longer overload with sameDefault false; returns -9 when no handler is
            // attached.
            if (eAdding_Par != null) return eAdding_Par(this.id, p_name, p_value, p_type, p_comment, p_wwpar, p_control, false);
            else return -9;
        }

        public int addPar(string p_name, string p_value, int p_type, string p_comment, int p_wwpar, bool p_control,bool sameDefault)
        {
            if (eAdding_Par != null) return eAdding_Par(this.id, p_name, p_value, p_type, p_comment, p_wwpar, p_control, sameDefault);
            else return -9;
        }

        public int delPar(string p_name, bool force_link)
        {
            // Looks up the parameter id by name in _AparameterID, but only when a handler exists;
            // otherwise it returns -9 without the lookup.
            if (eDeleting_Par != null) return eDeleting_Par(this.id, _AparameterID[p_name], force_link);
            else return -9;
        }

        public int addFor(string formula)
        {
            // Formula, MS and PMS operations use -10 as the result when no handler is attached,
            // while parameter operations use -9.
            if (eAdding_For != null) return eAdding_For(this.id, formula);
            else return -10;
        }

        public int delFor(int formula_id)
        {
            if (eDeleting_For != null) return eDeleting_For(formula_id);
            else return -10;
        }

        /// <summary>
        /// No return value; when no handler is attached the call has no effect.
        /// </summary>
        public void addKontur(string metka, string name, string group_name, bool value_kontur, bool value_savkon, bool value_svkntr)
        {
            if (eAdding_Kontur != null) eAdding_Kontur(this.id, metka, name, group_name, value_kontur, value_savkon, value_svkntr);
            else
            {
            }
        }

        public int addMS(int id_from, int id_to)
        {
            if (eAdding_MS != null) return eAdding_MS(this.id, id_from, id_to);
            else return -10;
        }
    }
}
