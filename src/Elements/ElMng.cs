using System;
using System.Collections.Generic;
using SData.Utilities;
using vsegmCS;
using System.Text;

namespace SData
{
	[Serializable]
	public class m_ElemMng
	{
		#region Свойства
		public int global_count { get; set; }
		public int last_nran_id { get; set; }
		public List<c_TreeStructObject> spm_objects { get; set; }
		public Dictionary<string, c_Object_common> spm_objects_common { get; set; }

		public List<string> ST_id_to_spec { get; set; }
		public Dictionary<int, int> ST_NomStMod_id_TO_analog_elem_id { get; set; } //nomstm_id -> elem_id
		public List<List<int>> ST_analog_elem_id_TO_exemplar_ids { get; set; }
		public List<List<int>> ST_analog_elem_id_TO_par_idens { get; set; }
		public List<List<int>> ST_exemplar_elem_id_TO_par_values { get; set; }
		public List<List<int>> ST_exemplar_elem_id_TO_properties { get; set; } 
		public List<List<int>> ST_analog_elem_id_TO_formula_ids { get; set; }
		public List<List<int>> ST_exemplar_elem_id_TO_ms_ids { get; set; }

		public List<int> internal_POSLED { get; set; }
		public int urgent_level { get; set; }
		public bool errorOnLoadingSpec { get; set; }
		public List<int> NRAN_on_Error { get; set; }
		public enum GetElemHint { byExemplarID, byAnalogID, byNomStModID };

		#endregion
		#region SetGet
		public List<int> GetElemExemplarIDsList(int elem_exemplar_id)
		{
			int ElemAnID = spm_objects[elem_exemplar_id].nran;
			return ST_analog_elem_id_TO_exemplar_ids[ElemAnID];
		}

		public Dictionary<int, int> GetDictLocalElemIDtoGlobalID(int parent_id)
		{

			Dictionary<int, int> dict = new Dictionary<int, int>();
			int Id = 1; //потому что локального Id=0 не бывает, в этом Id=1 для аналога sled
			for (int i = GetElem(parent_id).sled; i > 0; i = GetElem(i).spsled)
			{
				dict.Add(Id, i);
				Id++;
			}
			return dict;
		}

		public Dictionary<int, string> GetDictElemIDtoElemMetka(int parent_id)
		{

			Dictionary<int, string> dict = new Dictionary<int, string>();
			for (int i = GetElem(parent_id).sled; i > 0; i = GetElem(i).spsled)
			{
				dict.Add(i, GetElem(i).metka);
			}
			return dict;
		}

		public Dictionary<int, string> GetDictLocalElemIDtoElemMetka(int parent_id)
		{

			Dictionary<int, string> dict = new Dictionary<int, string>();
			int Id = 1; //потому что локального Id=0 не бывает, в этом Id=1 для аналога sled
			for (int i = GetElem(parent_id).sled; i > 0; i = GetElem(i).spsled)
			{
				dict.Add(Id, GetElem(i).metka);
				Id++;
			}
			return dict;
		}

		public Dictionary<string, int> GetDictElemMetkatoLocalElemID(int parent_id)
		{

			Dictionary<string, int> dict = new Dictionary<string, int>();
			int Id = 1; //потому что локального Id=0 не бывает, в этом Id=1 для аналога sled
			for (int i = GetElem(parent_id).sled; i > 0; i = GetElem(i).spsled)
			{
				if (!dict.ContainsKey(GetElem(i).metka))
				{
					dict.Add(GetElem(i).metka, Id);
				}
				Id++;

			}
			return dict;

		}


		public List<List<int>> GetST_analog_elem_id_TO_par_idens() { return ST_analog_elem_id_TO_par_idens; }
		public List<List<int>> GetST_exemplar_elem_id_TO_par_values() { return ST_exemplar_elem_id_TO_par_values; }
		public List<List<int>> GetST_analog_elem_id_TO_formula_ids() { return ST_analog_elem_id_TO_formula_ids; }
		public List<List<int>> GetST_exemplar_elem_id_TO_ms_ids() { return ST_exemplar_elem_id_TO_ms_ids; }
		public List<List<int>> GetST_exemplar_elem_id_TO_properties() { return ST_exemplar_elem_id_TO_properties; }



		public List<int> GetListNRAN()
		{
			List<int> thelist = new List<int>();
			//0 элемент = 0
			if (errorOnLoadingSpec)
			{
				thelist = NRAN_on_Error;
				errorOnLoadingSpec = false;
			}
			else
			{
				for (int i = 0; i < spm_objects.Count; i++)
					thelist.Add(spm_objects[i].nran);
			}
			return thelist;
		}

		public void FixST_analog_elem_id_TO_par_idens_after_Delete(int par_iden_id)
		{
			for (int i = 1; i < ST_analog_elem_id_TO_par_idens.Count; i++)
			{
				for (int k = 0; k < ST_analog_elem_id_TO_par_idens[i].Count; k++)
				{
					if (ST_analog_elem_id_TO_par_idens[i][k] == par_iden_id)
						ST_analog_elem_id_TO_par_idens[i][k] = 0;
				}

				for (int k = 0; k < ST_analog_elem_id_TO_par_idens[i].Count; k++)
				{
					if (ST_analog_elem_id_TO_par_idens[i][k] > par_iden_id)
						ST_analog_elem_id_TO_par_idens[i][k] = ST_analog_elem_id_TO_par_idens[i][k] - 1;
				}
			}
		}

		public void FixST_analog_elem_id_TO_for_after_Delete(int formula_id)
		{
			for (int i = 1; i < ST_analog_elem_id_TO_formula_ids.Count; i++)
			{
				for (int k = 0; k < ST_analog_elem_id_TO_formula_ids[i].Count; k++)
				{
					if (ST_analog_elem_id_TO_formula_ids[i][k] == formula_id)
						ST_analog_elem_id_TO_formula_ids[i][k] = 0;
				}

				for (int k = 0; k < ST_analog_elem_id_TO_formula_ids[i].Count; k++)
				{
					if (ST_analog_elem_id_TO_formula_ids[i][k] > formula_id)
						ST_analog_elem_id_TO_formula_ids[i][k] = ST_analog_elem_id_TO_formula_ids[i][k] - 1;
				}
			}
		}

		public void FixST_exemplar_elem_id_TO_par_values_after_Delete(int par_value_id)
		{
			for (int i = 1; i < ST_exemplar_elem_id_TO_par_values.Count; i++)
			{
				for (int k = 0; k < ST_exemplar_elem_id_TO_par_values[i].Count; k++)
				{
					if (ST_exemplar_elem_id_TO_par_values[i][k] == par_value_id)
						ST_exemplar_elem_id_TO_par_values[i][k] = 0;
				}

				for (int k = 0; k < ST_exemplar_elem_id_TO_par_values[i].Count; k++)
				{
					if (ST_exemplar_elem_id_TO_par_values[i][k] > par_value_id)
						ST_exemplar_elem_id_TO_par_values[i][k] = ST_exemplar_elem_id_TO_par_values[i][k] - 1;
				}
			}
		}

		public void FixST_exemplarANDanalog_elem_id_TO_par_values_nullValues()
		{

			for (int i = 1; i < ST_exemplar_elem_id_TO_par_values.Count; i++)
			{
				for (int k = 0; k < ST_exemplar_elem_id_TO_par_values[i].Count; k++)
				{
					if (ST_exemplar_elem_id_TO_par_values[i].Contains(0))
						ST_exemplar_elem_id_TO_par_values[i].Remove(0);
				}
			}

			for (int i = 1; i < ST_analog_elem_id_TO_par_idens.Count; i++)
			{
				for (int k = 0; k < ST_analog_elem_id_TO_par_idens[i].Count; k++)
				{
					if (ST_analog_elem_id_TO_par_idens[i].Contains(0))
						ST_analog_elem_id_TO_par_idens[i].Remove(0);
				}
			}


		}

		public int GetElemCount()
		{
			return spm_objects.Count;
		}

		public int GetElemAnalCount()
		{
			return spm_objects_common.Count;
		}

		public int GetGlobalCount()
		{
			return global_count;
		}

		#endregion
		#region Сообщения
		public void SetMessageUrgentLevel(int level)
		{
			urgent_level = level;
		}

		private void Message(string message_text, int message_urgent_level)
		{
			if (eWhantToSay != null && message_urgent_level <= urgent_level)
				eWhantToSay("[" + message_urgent_level + "] " + message_text);
		}
		#endregion
		#region Constructor/Destructor
		public m_ElemMng()
		{
			//исходный список всех совпадающих аналогов
			spm_objects = new List<c_TreeStructObject>();
			//спецификации всех существующих элементов ( [код], атрибуты )
			spm_objects.Add(new c_TreeStructObject(0, 0, "root"));

			spm_objects_common = new Dictionary<string, c_Object_common>();
			spm_objects_common.Add("empty.root.spm", new c_Object_common(0, "empty.root.spm"));

			ST_NomStMod_id_TO_analog_elem_id = new Dictionary<int, int>();
			ST_NomStMod_id_TO_analog_elem_id.Add(0, 0);

			//ST_spec_to_spec, id_analog (индексы соответсвуют id) - спецификации всех существующих элементов ( код, метка, тело )
			ST_id_to_spec = new List<string>();
			ST_id_to_spec.Add("empty.root.spm");

			//элементы родственные по значениям id -> экземпляры
			//это по сути  ssfe[p]
			ST_analog_elem_id_TO_exemplar_ids = new List<List<int>>();
			ST_analog_elem_id_TO_exemplar_ids.Add(new List<int>());

			//параметры родственные по значениям id -> идентификаторы параметров (ispot)
			ST_analog_elem_id_TO_par_idens = new List<List<int>>();
			ST_analog_elem_id_TO_par_idens.Add(new List<int>());

			//параметры родственные по значениям id -> значения параметров (vspot)
			ST_exemplar_elem_id_TO_par_values = new List<List<int>>();
			ST_exemplar_elem_id_TO_par_values.Add(new List<int>());

			//формулы родственные по значениям id -> идентификаторы формул (ispot)
			ST_analog_elem_id_TO_formula_ids = new List<List<int>>();
			ST_analog_elem_id_TO_formula_ids.Add(new List<int>());

			//id контура конкретного элемента
			ST_exemplar_elem_id_TO_ms_ids = new List<List<int>>();
			ST_exemplar_elem_id_TO_ms_ids.Add(new List<int>());

			ST_exemplar_elem_id_TO_properties = new List<List<int>>();
			ST_exemplar_elem_id_TO_properties.Add(new List<int>());

			internal_POSLED = new List<int>();
			internal_POSLED.Add(0);

			last_nran_id = 1;

			urgent_level = 0;
			errorOnLoadingSpec = false;
			NRAN_on_Error = new List<int>();
		}
		#endregion
		#region Parameters
		public void SetParamIDsToElem(int elem_exemplar_id, int par_iden_id, int par_value_id)
		{
			int elemAID = spm_objects[elem_exemplar_id].nran;

			if (!ST_analog_elem_id_TO_par_idens[elemAID].Contains(par_iden_id))
				ST_analog_elem_id_TO_par_idens[elemAID].Add(par_iden_id);

			if (!ST_exemplar_elem_id_TO_par_values[elem_exemplar_id].Contains(par_value_id))
				ST_exemplar_elem_id_TO_par_values[elem_exemplar_id].Add(par_value_id);
		}

		public void SetFormulaIDToElemByExemplarID(int elem_exemplar_id, int formula_id)
		{
			int elemAID = spm_objects[elem_exemplar_id].nran;
			ST_analog_elem_id_TO_formula_ids[elemAID].Add(formula_id);
		}

		public void SetPropertyIDToElemByExemplarID(int elem_exemplar_id, int property_id)
		{
			ST_exemplar_elem_id_TO_properties[elem_exemplar_id].Add(property_id);
		}

		public void SetFormulaIDToElemByAnalogID(int elem_analog_id, int formula_id)
		{
			if (elem_analog_id < ST_analog_elem_id_TO_formula_ids.Count)
				ST_analog_elem_id_TO_formula_ids[elem_analog_id].Add(formula_id);
			else
				Message("Ошибка привязки формулы к аналогу (elem_analog_id=" + elem_analog_id + ";), скорее всего формулы \"поплыли\".", 3);
		}

		public void SetMSIDToElemByExemplarID(int elem_exemplar_id, int ms_id)
		{
			ST_exemplar_elem_id_TO_ms_ids[elem_exemplar_id].Add(ms_id);
		}

		public void SetNomStModIDToElem(int elem_analog_id, int nomstm_id)
		{
			spm_objects_common[ST_id_to_spec[elem_analog_id]].nomstm = nomstm_id;
			//если есть NomStM для данного аналога, то он не первый и равен данному NomStM
			if (ST_NomStMod_id_TO_analog_elem_id.ContainsKey(nomstm_id))
				ST_NomStMod_id_TO_analog_elem_id[nomstm_id] = elem_analog_id;
			else
				ST_NomStMod_id_TO_analog_elem_id.Add(nomstm_id, elem_analog_id);
		}
		#endregion
		#region Параметры - события
		////нужно защищать у тех, кто подключен к событию
		public event eNeededInitializeParValuesDelegate eNeededInitializeParValues;
		public event eNeededAddingParDelegate eNeededAddingPar;
		public event eNeededDeletingParDelegate eNeededDeletingPar;
		public event eNeededDeletingForDelegate eNeededDeletingFor;
		public event eNeededAddingForDelegate eNeededAddingFor;
		public event eNeededAddingKonturDelegate eNeededAddingKontur;
		public event eNeededAddingMSDelegate eNeededAddingMS;
		public event eNeededParDictDelegate eNeededParDict;
		public event eNeededFormulsListDelegate eNeededFormulsList;
		public event eNeededTsepListDelegate eNeededTsepList;
		public event eNeedToDeleteParValueDelegate eNeedToDeleteParValue;
		public event eNeedToDeleteParIdenDelegate eNeedToDeleteParIden;
		public event eNeedToDeleteFormulaDelegate eNeedToDeleteFormula;
		public event eNeedToDeleteKonturDelegate eNeedToDeleteKontur;
		public event eNeedToDeleteMSDelegate eNeedToDeleteMS;

		////нужно чтобы просто посылать свои сообщения наружу
		public event eWhantToSayDelegate eWhantToSay;
		//т.к. система не должна знать, что такое SData, то пересылаем запрос системе, а она взаимодейтсивует с SData через его ссылку
		public event eWhantGetSDataDelegate eWhantGetSData;

		private List<int> return_elem_eWhantToGetAllExemplarsIDs(int analog_elem_id)
		{
			return ST_analog_elem_id_TO_exemplar_ids[analog_elem_id];
		}

		private void return_elem_eAdding_Kontur(int ElemID, string metka, string name, string group_name, bool value_kontur,
			bool value_savkon, bool value_svkntr)
		{
			if (eNeededAddingKontur != null)
				eNeededAddingKontur(ElemID, metka, name, group_name, value_kontur, value_savkon, value_svkntr);
			else
			{
				//предупреждение не нужно, т.к. это событие прими-событие (его обрабатывает свой-же класс, если не обработает никто, то этого не произойдет)
			}
		}

		private int return_elem_eAdding_MS(int ElemID, int id_from, int id_to)
		{
			if (eNeededAddingMS != null)
				return eNeededAddingMS(ElemID, id_from, id_to);
			else
				return -1;
		}

		private SData return_elem_eWhantToGetSData()
		{
			if (eWhantGetSData != null)
				return eWhantGetSData();
			else
				return null;
		}

		private c_Object_common return_elem_eWhantToChangeSpec(int exemplar_elem_id, string new_spec)
		{
			int ElemAnID = spm_objects[exemplar_elem_id].nran;
			c_Object_common TheObj = spm_objects_common[ST_id_to_spec[ElemAnID]];
			//если выясняется, что tself.spec уже существует, то это ошибка

			string old_spec = TheObj.spec;

			if (!spm_objects_common.ContainsKey(new_spec))
			{
				TheObj.spec = new_spec;
				ST_id_to_spec[ElemAnID] = new_spec;
				spm_objects_common.Remove(old_spec);
				spm_objects_common.Add(new_spec, TheObj);
			}
			else
			{
				Message("Данный код уже существует", 3);
			}
			return TheObj;
		}

		private void return_elem_eWhantToChangeNomSTM(int analog_elem_id, int nomstm)
		{
			if (!ST_NomStMod_id_TO_analog_elem_id.ContainsKey(nomstm))
				ST_NomStMod_id_TO_analog_elem_id.Add(nomstm, analog_elem_id);
			else
				ST_NomStMod_id_TO_analog_elem_id[nomstm] = analog_elem_id;
		}

		private int return_elem_eAdding_For(int elem_id, string formula)
		{
			if (eNeededAddingFor != null)
				return eNeededAddingFor(elem_id, formula);
			else
				return -1;
		}

		private int return_elem_eDeleting_For(int formula_id)
		{
			if (eNeededDeletingFor != null)
			{
				int result = eNeededDeletingFor(formula_id);
				foreach (List<int> formula_ids in ST_analog_elem_id_TO_formula_ids) formula_ids.RemoveAll(id => id == 0);
				return result;
			}
			else
				return -1;
		}

		private int return_elem_eAdding_Par(int elem_id, string p_name, string p_value, int p_type, string p_comment, int p_wwpar, bool p_control, bool sameDefault)
		{
			if (eNeededAddingPar != null)
				return eNeededAddingPar(elem_id, p_name, p_value, p_type, p_comment, p_wwpar, p_control, sameDefault);
			else
				return -1;
		}

		private int return_elem_eDeleting_Par(int elem_exemplar_id, int par_id, bool force_link)
		{
			if (this.eNeededDeletingPar != null)
				return this.eNeededDeletingPar(elem_exemplar_id, par_id, force_link);
			else
				return -1;
		}
        #endregion
        #region Элементы
        public int AddElem(string name, string special_name, int parent_id)
        {
            int ElemAnID = -1;
            bool analog_exists = false;
            int new_id = spm_objects.Count;

            if (spm_objects_common.ContainsKey(special_name))
            {
                ElemAnID = spm_objects_common[special_name].id;
                analog_exists = true;
            }
            else
            {
                ElemAnID = last_nran_id;
                spm_objects_common.Add(special_name, new c_Object_common(ElemAnID, special_name));
                spm_objects_common[special_name].id_of_first_examplar = new_id;
                ST_id_to_spec.Add(special_name);
                ST_analog_elem_id_TO_exemplar_ids.Add(new List<int>());
                ST_analog_elem_id_TO_par_idens.Add(new List<int>());
                ST_analog_elem_id_TO_formula_ids.Add(new List<int>());
                last_nran_id++;
            }

            spm_objects.Add(new c_TreeStructObject(ElemAnID, parent_id, name));
            ST_exemplar_elem_id_TO_par_values.Add(new List<int>());
            ST_exemplar_elem_id_TO_properties.Add(new List<int>());
            ST_analog_elem_id_TO_exemplar_ids[ElemAnID].Add(new_id);
            ST_exemplar_elem_id_TO_ms_ids.Add(new List<int>());

            i_Element parent = GetElem(parent_id);
            i_Element TheElem = GetElem(new_id);
            if (parent != null)
            {
                int childs_count = parent.AchildID.Count;
                if (childs_count == 0)
                    parent.sled = new_id;
                if (childs_count > 0)
                {
                    GetElem(parent.AchildID[childs_count - 1]).spsled = new_id;
                    TheElem.sppred = parent.AchildID[childs_count - 1];
                }
            }
            TheElem.resh = new_id;

            //у существующего аналога параметры уже есть, нужны значения для нового экземпляра
            if (analog_exists)
                ST_exemplar_elem_id_TO_par_values[new_id].AddRange(eNeededInitializeParValues(ST_analog_elem_id_TO_par_idens[ElemAnID]));

            global_count += 1;
            return new_id;
        }

        public void DelElem(int exemplar_elem_id)
        {
            _DelElem(exemplar_elem_id, false, false);
        }

        public void DelElem(int exemplar_elem_id, bool just_mark)
        {
            _DelElem(exemplar_elem_id, just_mark, false);
        }

        public void DelElem(int exemplar_elem_id, bool just_mark, bool donot_edit_brothers)
        {
            _DelElem(exemplar_elem_id, just_mark, donot_edit_brothers);
        }

        private void _DelElem(int exemplar_elem_id, bool just_mark, bool donot_edit_brothers)
        {
            List<int> ids = get_Childs_ids(exemplar_elem_id);
            ids.Add(exemplar_elem_id);
            ids.Sort();
            //удаляем с конца, чтобы не сбивать номера еще не удаленных
            for (int i = ids.Count - 1; i >= 0; i--)
                _DelElemSingle(ids[i], just_mark, donot_edit_brothers);
        }

        private List<int> get_Childs_ids(int root_exemplar_id)
        {
            List<int> ids = new List<int>();
            for (int i = spm_objects[root_exemplar_id].sled; i > 0; i = spm_objects[i].spsled)
            {
                ids.Add(i);
                ids.AddRange(get_Childs_ids(i));
            }
            return ids;
        }

        private void _DelElemSingle(int exemplar_elem_id, bool just_mark, bool donot_edit_brothers)
        {
            int ElemAnID = spm_objects[exemplar_elem_id].nran;
            c_Object_common TheCommon = spm_objects_common[ST_id_to_spec[ElemAnID]];
            string spec = ST_id_to_spec[ElemAnID];

            //последний ли это экземпляр данного аналога
            List<int> exemplars = new List<int>();
            foreach (int id in ST_analog_elem_id_TO_exemplar_ids[ElemAnID])
                if (id > 0) exemplars.Add(id);
            bool last_exemplar = exemplars.Count == 1;

            c_TreeStructObject TheObj = spm_objects[exemplar_elem_id];
            if (!donot_edit_brothers)
            {
                TheObj.modified = false;
                TheObj.added = false;
                TheObj.deleted = true;
                int next_id = TheObj.spsled;
                int prev_id = TheObj.sppred;
                if (TheObj.sppred > 0)
                    spm_objects[TheObj.sppred].spsled = next_id;
                else
                    spm_objects[TheObj.pred].sled = next_id;
                if (TheObj.spsled > 0)
                    spm_objects[TheObj.spsled].sppred = prev_id;
            }
            TheObj.resh = 0;

            if (just_mark) return;

            // значения параметров ===================================================
            List<int> par_values = ST_exemplar_elem_id_TO_par_values[exemplar_elem_id];
            if (eNeedToDeleteParValue != null)
            {
                for (int i = 0; i < par_values.Count; i++)
                {
                    int par_value_id = par_values[i];
                    eNeedToDeleteParValue(par_value_id);
                    FixST_exemplar_elem_id_TO_par_values_after_Delete(par_value_id);
                }
            }
            else
                Message("Не установлен обработчик события eNeedToDeleteParValue", 9);
            ST_exemplar_elem_id_TO_par_values.RemoveAt(exemplar_elem_id);

            // контуры ===============================================================
            List<int> properties = ST_exemplar_elem_id_TO_properties[exemplar_elem_id];
            if (eNeedToDeleteKontur != null)
            {
                for (int i = 0; i < properties.Count; i++)
                {
                    int property_id = properties[i];
                    eNeedToDeleteKontur(property_id);
                    FixIDsAfterDelete(ST_exemplar_elem_id_TO_properties, property_id, 1);
                }
            }
            else
                Message("Не установлен обработчик события eNeedToDeleteKontur", 9);
            ST_exemplar_elem_id_TO_properties.RemoveAt(exemplar_elem_id);

            // MS ====================================================================
            List<int> ms_ids = ST_exemplar_elem_id_TO_ms_ids[exemplar_elem_id];
            if (eNeedToDeleteMS != null)
            {
                for (int i = 0; i < ms_ids.Count; i++)
                {
                    int ms_id = ms_ids[i];
                    eNeedToDeleteMS(ms_id);
                    FixIDsAfterDelete(ST_exemplar_elem_id_TO_ms_ids, ms_id, 1);
                }
            }
            else
                Message("Не установлен обработчик события eNeedToDeleteMS", 9);
            ST_exemplar_elem_id_TO_ms_ids.RemoveAt(exemplar_elem_id);

            spm_objects.RemoveAt(exemplar_elem_id);
            FixIDsAfterDelete(ST_analog_elem_id_TO_exemplar_ids, exemplar_elem_id, 0);

            ST_analog_elem_id_TO_exemplar_ids[ElemAnID].Remove(0);
            if (ST_analog_elem_id_TO_exemplar_ids[ElemAnID].Count > 0)
            {
                for (int i = 0; i < ST_analog_elem_id_TO_exemplar_ids[ElemAnID].Count; i++)
                    if (ST_analog_elem_id_TO_exemplar_ids[ElemAnID][i] != 0)
                    {
                        TheCommon.id_of_first_examplar = ST_analog_elem_id_TO_exemplar_ids[ElemAnID][i];
                        break;
                    }
            }
            else
                TheCommon.id_of_first_examplar = 0;

            for (int a = 1; a < spm_objects_common.Count; a++)
            {
                if (a == ElemAnID) continue;
                c_Object_common common = spm_objects_common[ST_id_to_spec[a]];
                if (common.id_of_first_examplar == exemplar_elem_id)
                    common.id_of_first_examplar = 0;
                if (common.id_of_first_examplar > exemplar_elem_id)
                    common.id_of_first_examplar = common.id_of_first_examplar - 1;
            }

            //перенумерация ссылок дерева
            for (int e = 1; e < spm_objects.Count; e++)
            {
                c_TreeStructObject obj = spm_objects[e];
                if (obj.sled == exemplar_elem_id) obj.sled = -1;
                if (obj.sled > exemplar_elem_id) obj.sled = obj.sled - 1;
                if (obj.pred == exemplar_elem_id) obj.pred = -1;
                if (obj.pred > exemplar_elem_id) obj.pred = obj.pred - 1;
                if (obj.spsled == exemplar_elem_id) obj.spsled = -1;
                if (obj.spsled > exemplar_elem_id) obj.spsled = obj.spsled - 1;
                if (obj.sppred == exemplar_elem_id) obj.sppred = -1;
                if (obj.sppred > exemplar_elem_id) obj.sppred = obj.sppred - 1;
                if (obj.resh == exemplar_elem_id) obj.resh = -1;
                if (obj.resh > exemplar_elem_id) obj.resh = obj.resh - 1;
            }

            if (!last_exemplar) return;

            //удаляем аналог целиком
            ST_analog_elem_id_TO_exemplar_ids.RemoveAt(ElemAnID);
            last_nran_id -= 1;
            ST_id_to_spec.RemoveAt(ElemAnID);

            for (int e = 0; e < spm_objects.Count; e++)
            {
                if (spm_objects[e].nran == ElemAnID) spm_objects[e].nran = 0;
                if (spm_objects[e].nran > ElemAnID) spm_objects[e].nran = spm_objects[e].nran - 1;
            }

            for (int a = 1; a < ST_id_to_spec.Count; a++)
            {
                c_Object_common common = spm_objects_common[ST_id_to_spec[a]];
                if (common.id == ElemAnID) common.id = 0;
                if (common.id > ElemAnID) common.id = common.id - 1;
            }
            spm_objects_common.Remove(spec);
            foreach (int nomstm in new List<int>(ST_NomStMod_id_TO_analog_elem_id.Keys))
            {
                if (ST_NomStMod_id_TO_analog_elem_id[nomstm] == ElemAnID) ST_NomStMod_id_TO_analog_elem_id.Remove(nomstm);
                else if (ST_NomStMod_id_TO_analog_elem_id[nomstm] > ElemAnID) ST_NomStMod_id_TO_analog_elem_id[nomstm] -= 1;
            }

            // идентификаторы параметров =============================================
            List<int> par_idens = ST_analog_elem_id_TO_par_idens[ElemAnID];
            if (eNeedToDeleteParIden != null)
            {
                for (int i = 0; i < par_idens.Count; i++)
                {
                    int par_iden_id = par_idens[i];
                    eNeedToDeleteParIden(par_iden_id);
                    FixST_analog_elem_id_TO_par_idens_after_Delete(par_iden_id);
                }
            }
            else
                Message("Не установлен обработчик события eNeedToDeleteParIden", 9);
            ST_analog_elem_id_TO_par_idens.RemoveAt(ElemAnID);

            // формулы ===============================================================
            List<int> formula_ids = ST_analog_elem_id_TO_formula_ids[ElemAnID];
            if (eNeedToDeleteFormula != null)
            {
                for (int i = 0; i < formula_ids.Count; i++)
                {
                    int formula_id = formula_ids[i];
                    eNeedToDeleteFormula(formula_id);
                }
            }
            else
                Message("Не установлен обработчик события eNeedToDeleteFormula", 9);
            ST_analog_elem_id_TO_formula_ids.RemoveAt(ElemAnID);
        }

        public i_Element GetElem(int id)
        {
            return _GetElem(id);
        }

        public i_Element GetElem(int id, GetElemHint hint)
        {
            i_Element TheElem = null;
            if (hint == GetElemHint.byNomStModID)
            {
                if (ST_NomStMod_id_TO_analog_elem_id.ContainsKey(id) && ST_NomStMod_id_TO_analog_elem_id[id] < ST_id_to_spec.Count)
                    TheElem = _GetElem(spm_objects_common[ST_id_to_spec[ST_NomStMod_id_TO_analog_elem_id[id]]].id_of_first_examplar);
            }
            if (hint == GetElemHint.byAnalogID)
            {
                if (id > 0 && id < ST_analog_elem_id_TO_exemplar_ids.Count && ST_analog_elem_id_TO_exemplar_ids[id].Count > 0)
                    TheElem = _GetElem(ST_analog_elem_id_TO_exemplar_ids[id][0]);
            }
            if (hint == GetElemHint.byExemplarID)
                TheElem = _GetElem(id);
            return TheElem;
        }

        public i_Element GetElem(int parent_id, int local_id)
        {
            Dictionary<int, int> dict = GetDictLocalElemIDtoGlobalID(parent_id);
            if (dict.ContainsKey(local_id))
                return _GetElem(dict[local_id]);
            else
                return null;
        }

        public i_Element GetElem(string spec)
        {
            i_Element TheElem = null;
            if (spm_objects_common.ContainsKey(spec))
                TheElem = _GetElem(spm_objects_common[spec].id_of_first_examplar);
            return TheElem;
        }

        private i_Element _GetElem(int id)
        {
            i_Element TheElem = null;
            if (id > 0 && id < spm_objects.Count)
            {
                int ElemAnID = spm_objects[id].nran;

                List<int> childs = new List<int>();
                for (int i = spm_objects[id].sled; i > 0; i = spm_objects[i].spsled)
                    childs.Add(i);

                SParDictionary<string, int> par_dict = null;
                if (eNeededParDict != null)
                    par_dict = eNeededParDict(ST_exemplar_elem_id_TO_par_values[id]);

                Dictionary<string, int> formulas = new Dictionary<string, int>();
                List<i_Formula> formulas_list = new List<i_Formula>();
                if (eNeededFormulsList != null)
                    formulas_list = eNeededFormulsList(ElemAnID);
                else
                    Message("Не установлен обработчик события eNeededFormulsList", 9);
                for (int i = 0; i < formulas_list.Count; i++)
                    if (!formulas.ContainsKey(formulas_list[i].formula))
                        formulas.Add(formulas_list[i].formula, formulas_list[i].id);

                List<int> tseps = new List<int>();
                if (eNeededTsepList != null && spm_objects_common.ContainsKey(ST_id_to_spec[ElemAnID]))
                    tseps = eNeededTsepList(spm_objects_common[ST_id_to_spec[ElemAnID]].nomstm);

                TheElem = new i_Element(id, spm_objects[id], spm_objects_common[ST_id_to_spec[ElemAnID]], childs, par_dict, formulas, tseps);
                TheElem.eWantToChangeSpec += new i_Element.eWantToChangeSpecDelegate(return_elem_eWhantToChangeSpec);
                TheElem.eWantToChangeNomSTM += new i_Element.eWantToChangeNomSTMDelegate(return_elem_eWhantToChangeNomSTM);
                TheElem.eAdding_Par += new i_Element.eAdding_ParDelegate(return_elem_eAdding_Par);
                TheElem.eDeleting_Par += new i_Element.eDeleting_ParDelegate(return_elem_eDeleting_Par);
                TheElem.eAdding_For += new i_Element.eAdding_ForDelegate(return_elem_eAdding_For);
                TheElem.eDeleting_For += new i_Element.eDeleting_ForDelegate(return_elem_eDeleting_For);
                TheElem.eAdding_MS += new i_Element.eAdding_MSDelegate(return_elem_eAdding_MS);
                TheElem.eAdding_Kontur += new i_Element.eAdding_KonturDelegate(return_elem_eAdding_Kontur);
                TheElem.eWantToGetSData += new i_Element.eWhantToGetSDataDelegate(return_elem_eWhantToGetSData);
                TheElem.eWantToGetAllExemplarsIDs += new i_Element.eWantToGetAllExemplarsIDsDelegate(return_elem_eWhantToGetAllExemplarsIDs);
            }
            return TheElem;
        }
        #endregion
        #region Элементы- вспомогательные методы
        public int GetElemIdByParId(int ParId)
        {
            int ElemId = 0;

            List<List<int>> PARametr_to_ElEM = GetST_exemplar_elem_id_TO_par_values();

            for (int i = 0; i < PARametr_to_ElEM.Count; i++)
            {
                if (PARametr_to_ElEM[i].Contains(ParId))
                {
                    ElemId = i;
                    break;
                }
            }

            return ElemId;
        }

        public void SetInResh(int elem_id, bool include_into_resh)
        {
            if (!(elem_id < spm_objects.Count)) return;

            if (include_into_resh)
                spm_objects[elem_id].resh = elem_id;
            else
                spm_objects[elem_id].resh = 0;

            if (spm_objects[elem_id].sled > 0)
            {
                for (int i = spm_objects[elem_id].sled; i > 0; i = spm_objects[i].spsled)
                    SetInResh(i, include_into_resh);
            }
        }

        private void ChangeSpec(int exemplar_elem_id, string new_spec)
        {
            int ElemAnID = spm_objects[exemplar_elem_id].nran;
            string old_spec = ST_id_to_spec[ElemAnID];

            if (spm_objects_common.ContainsKey(new_spec))
            {
                spm_objects[exemplar_elem_id].nran = spm_objects_common[new_spec].id;
                if (ST_analog_elem_id_TO_exemplar_ids[ElemAnID].Count == 1)
                    spm_objects_common.Remove(old_spec);
            }
            else if (ST_analog_elem_id_TO_exemplar_ids[ElemAnID].Count == 1)
            {
                c_Object_common TheObj = spm_objects_common[old_spec];
                TheObj.spec = new_spec;
                spm_objects_common.Remove(old_spec);
                spm_objects_common.Add(new_spec, TheObj);
                ST_id_to_spec[ElemAnID] = new_spec;
            }
        }

        private void RemoveCommonObject(string common_spec)
        {
            c_Object_common TheObj = spm_objects_common[common_spec];
            int ElemAnID = TheObj.id;
            spm_objects_common.Remove(common_spec);
            ST_id_to_spec.Remove(common_spec);
            ST_analog_elem_id_TO_formula_ids.RemoveAt(ElemAnID);
            ST_analog_elem_id_TO_exemplar_ids.RemoveAt(ElemAnID);
            ST_analog_elem_id_TO_par_idens.RemoveAt(ElemAnID);
            for (int i = 1; i < spm_objects.Count; i++)
            {
                if (spm_objects[i].nran > ElemAnID)
                    spm_objects[i].nran = spm_objects[i].nran - 1;
            }
        }

        //удаленный id обнуляется, большие сдвигаются на единицу
        private void FixIDsAfterDelete(List<List<int>> lists, int deleted_id, int first_index)
        {
            for (int i = first_index; i < lists.Count; i++)
            {
                for (int k = 0; k < lists[i].Count; k++)
                {
                    if (lists[i][k] == deleted_id)
                        lists[i][k] = 0;
                }

                for (int k = 0; k < lists[i].Count; k++)
                {
                    if (lists[i][k] > deleted_id)
                        lists[i][k] = lists[i][k] - 1;
                }
            }
        }

        private List<int> CountIspAN(List<int> nran)
        {
            List<int> counts = new List<int>();
            Dictionary<int, List<int>> analog_to_exemplars = new Dictionary<int, List<int>>();
            for (int i = 1; i < nran.Count; i++)
            {
                int analog_id = nran[i];
                if (!analog_to_exemplars.ContainsKey(analog_id))
                    analog_to_exemplars.Add(analog_id, new List<int> { i });
                else
                    analog_to_exemplars[analog_id].Add(i);
            }
            for (int n = 1; n < analog_to_exemplars.Keys.Count + 1; n++)
            {
                if (analog_to_exemplars.ContainsKey(n))
                    counts.Add(analog_to_exemplars[n].Count);
                else
                    Message("Не правильно сформировался словарь для составления раздела ispAN", 10);
            }
            return counts;
        }
        #endregion
        #region Загрузка элементов
        public void loadElemFromSPB(string filename)
		{
			Message("Начало метода чтения разделов с данными по элементам", 81);
			//чтение ядра спецификации
			vsegmCS.TSegmBase baza = null;
			vsegmCS.VBaz.baz_wklbz(ref baza, 4, filename);

			System.GC.Collect();
			//METEL ==================================================================================
			int razdelitemscount = s_utils.getRazdelItemsCount("METEL", baza);
			int razdelitemsize = s_utils.getRazdelItemSize("METEL", baza);
			List<string> metkas = new List<string>();
			metkas.Add("");
			metkas.AddRange(s_utils.getStringFromBinaryBySize
					(
						s_utils.getBytesFromSPBRazdel("METEL", 1, razdelitemscount * razdelitemsize, baza),
						razdelitemsize
					));
			Message("-Считали METEL (" + razdelitemscount * razdelitemsize + " байт, " + razdelitemscount + " элементов)", 85);
			//SPEC ==================================================================================
			razdelitemscount = s_utils.getRazdelItemsCount("SPEC", baza);
			razdelitemsize = s_utils.getRazdelItemSize("SPEC", baza);
			List<string> specs = new List<string>();
			specs.Add("empty.root.spm");
			specs.AddRange(s_utils.getStringFromBinaryBySize
					(
						s_utils.getBytesFromSPBRazdel("SPEC", 1, razdelitemscount * razdelitemsize, baza),
						razdelitemsize
					));
			Message("-Считали SPEC (" + razdelitemscount * razdelitemsize + " байт, " + razdelitemscount + " элементов)", 85);
			//KOLAN ==================================================================================
			razdelitemscount = 0;
			razdelitemsize = s_utils.getRazdelItemSize("kolAN", baza);
			List<float> kols = new List<float>();
			kols.Add(0);
			try
			{
				razdelitemscount = s_utils.getRazdelItemsCount("kolAN", baza) * razdelitemsize;
				kols.AddRange(
						s_utils.getFloatFromBinary
						(
							s_utils.getBytesFromSPBRazdel("kolAN", 1, razdelitemscount, baza)
						)
						);
				Message("-Считали kolAN (" + razdelitemscount + " байт, " + razdelitemscount + " элементов)", 85);
			}
			catch (Exception) { Message("- !!! Ошибка чтения kolAN !!!", 10); }
			//STNAM ==================================================================================
			int razdelitemsize_h = s_utils.getRazdelItemSize("STNAM", baza);
			int razdeldizescount_h = s_utils.getRazdelItemsCount("STNAM", baza) * razdelitemsize_h;
			List<s_utils.ST> byST = new List<s_utils.ST>();
			byST.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STNAM", 1, razdeldizescount_h, baza)));
			Message("-Считали STNAM (" + razdeldizescount_h + " байт, " + razdeldizescount_h / razdelitemsize_h + " элементов)", 85);
			//NAME ==================================================================================
			razdelitemscount = s_utils.getRazdelItemsCount("NAME", baza);
			List<string> names = new List<string>();
			names.Add("");
			names.AddRange(s_utils.getStringFormBinaryByST
					(
					s_utils.getBytesFromSPBRazdel("NAME", 1, razdelitemscount, baza),
						byST
					));
			Message("-Считали NAME (" + razdelitemscount + " байт, " + razdelitemscount + " элементов)", 85);
			//NRAN ==================================================================================
			razdelitemsize = s_utils.getRazdelItemSize("NRAN", baza);
			int razdeldizescount = s_utils.getRazdelItemsCount("NRAN", baza) * razdelitemsize;
			List<int> nrans = new List<int>();
			nrans.Add(0);
			nrans.AddRange(
					s_utils.getIntFromBinary
					(
						s_utils.getBytesFromSPBRazdel("NRAN", 1, razdeldizescount, baza)
					)
					);
			Message("-Считали NRAN (" + razdeldizescount + " байт, " + razdeldizescount / razdelitemsize + " элементов)", 85);
			//ADAN ==================================================================================
			razdelitemsize = s_utils.getRazdelItemSize("ADAN", baza);
			razdeldizescount = s_utils.getRazdelItemsCount("ADAN", baza) * razdelitemsize;
			List<int> ADANS = new List<int>();
			ADANS.Add(0);
			ADANS.AddRange(
					s_utils.getIntFromBinary
					(
						s_utils.getBytesFromSPBRazdel("ADAN", 1, razdeldizescount, baza)
					)
					);
			Message("-Считали ADAN (" + razdeldizescount + " байт, " + razdeldizescount / razdelitemsize + " элементов)", 85);
			//SLED ==================================================================================
			razdelitemsize = s_utils.getRazdelItemSize("SLED", baza);
			razdeldizescount = s_utils.getRazdelItemsCount("SLED", baza) * razdelitemsize;
			List<int> slesdsds = new List<int>();
			slesdsds.Add(0);
			slesdsds.AddRange(
					s_utils.getIntFromBinary
					(
						s_utils.getBytesFromSPBRazdel("SLED", 1, razdeldizescount, baza)
					)
					);
			Message("-Считали SLED (" + razdeldizescount + " байт, " + razdeldizescount / razdelitemsize + " элементов)", 85);
			//PRED ==================================================================================
			razdelitemsize = s_utils.getRazdelItemSize("PRED", baza);
			razdeldizescount = s_utils.getRazdelItemsCount("PRED", baza) * razdelitemsize;
			List<int> predsdsds = new List<int>();
			predsdsds.Add(0);
			predsdsds.AddRange(
					s_utils.getIntFromBinary
					(
						s_utils.getBytesFromSPBRazdel("PRED", 1, razdeldizescount, baza)
					)
					);
			Message("-Считали PRED (" + razdeldizescount + " байт, " + razdeldizescount / razdelitemsize + " элементов)", 85);
			//SPSLED ==================================================================================
			razdelitemsize = s_utils.getRazdelItemSize("SPSLED", baza);
			razdeldizescount = s_utils.getRazdelItemsCount("SPSLED", baza) * razdelitemsize;
			List<int> specslesdsds = new List<int>();
			specslesdsds.Add(0);
			specslesdsds.AddRange(
					s_utils.getIntFromBinary
					(
						s_utils.getBytesFromSPBRazdel("SPSLED", 1, razdeldizescount, baza)
					)
					);
			Message("-Считали SPSLED (" + razdeldizescount + " байт, " + razdeldizescount / razdelitemsize + " элементов)", 85);
			//SPPRED ==================================================================================
			razdelitemsize = s_utils.getRazdelItemSize("SPPRED", baza);
			razdeldizescount = s_utils.getRazdelItemsCount("SPPRED", baza) * razdelitemsize;
			List<int> specpredsds = new List<int>();
			specpredsds.Add(0);
			specpredsds.AddRange(
					s_utils.getIntFromBinary
					(
						s_utils.getBytesFromSPBRazdel("SPPRED", 1, razdeldizescount, baza)
					)
					);
			Message("-Считали SPPRED (" + razdeldizescount + " байт, " + razdeldizescount / razdelitemsize + " элементов)", 85);
			//RESH ==================================================================================
			razdelitemsize = s_utils.getRazdelItemSize("RESH", baza);
			razdeldizescount = s_utils.getRazdelItemsCount("RESH", baza) * razdelitemsize;
			List<int> reshes = new List<int>();
			reshes.Add(0);
			reshes.AddRange(
					s_utils.getIntFromBinary
					(
						s_utils.getBytesFromSPBRazdel("RESH", 1, razdeldizescount, baza)
					)
					);
			Message("-Считали RESH (" + razdeldizescount + " байт, " + razdeldizescount / razdelitemsize + " элементов)", 85);
			//POSLED ==================================================================================
			razdelitemsize = s_utils.getRazdelItemSize("POSLED", baza);
			razdeldizescount = s_utils.getRazdelItemsCount("POSLED", baza) * razdelitemsize;
			internal_POSLED = new List<int>();
			internal_POSLED.Add(0);
			internal_POSLED.AddRange(
					s_utils.getIntFromBinary
					(
						s_utils.getBytesFromSPBRazdel("POSLED", 1, razdeldizescount, baza)
					)
					);
			Message("-Считали POSLED (" + razdeldizescount + " байт, " + razdeldizescount / razdelitemsize + " элементов)", 85);
			//TIP ==================================================================================
			razdelitemsize = s_utils.getRazdelItemSize("TIP", baza);
			razdelitemscount = s_utils.getRazdelItemsCount("TIP", baza);
			List<char> types = new List<char>();
			types.Add('!');
			types.AddRange(
					s_utils.getCharFromBinary
					(
						s_utils.getBytesFromSPBRazdel("TIP", 1, razdelitemscount, baza)
					)
					);
			Message("-Считали TIP (" + razdelitemscount + " байт, " + razdelitemscount + " элементов)", 85);
			//TELO ==================================================================================
			razdelitemsize = s_utils.getRazdelItemSize("TELO", baza);
			razdelitemscount = s_utils.getRazdelItemsCount("TELO", baza);
			List<char> telos = new List<char>();
			telos.Add('!');
			telos.AddRange(
					s_utils.getCharFromBinary
					(
						s_utils.getBytesFromSPBRazdel("TELO", 1, razdelitemscount, baza)
					)
					);
			Message("-Считали TELO (" + razdelitemscount + " байт, " + razdelitemscount + " элементов)", 85);

			vsegmCS.VBaz.baz_wykbz(baza); //закрываем ядро спецификации

			System.GC.Collect();

			var razdelAnalitics = new Dictionary<int, int>();

			//заполняем список аналогов id_analog->ST_id_to_spec
			//<-id_analog->id_first_examplar->first_exemplar.nran
			for (int s = 1; s < specs.Count; s++)
			{
				if (!spm_objects_common.ContainsKey(specs[s]))
				{
					int identifical = spm_objects_common.Count;
					//заносим, совпадающих аналогов, соотв id_analog->id_exemplar
					var TheObj = new c_Object_common(identifical, specs[s]);
					TheObj.id_of_first_examplar = ADANS[s];
					if (s < kols.Count)
						TheObj.kolAN = kols[s];
					spm_objects_common.Add(specs[s], TheObj);
					ST_id_to_spec.Add(specs[s]);

					ST_analog_elem_id_TO_exemplar_ids.Add(new List<int>());
					ST_analog_elem_id_TO_par_idens.Add(new List<int>());
					ST_analog_elem_id_TO_formula_ids.Add(new List<int>());
					last_nran_id++;
					razdelAnalitics.Add(s, TheObj.id);
				}
				else
				{
					Message("Элемент с кодом " + specs[s] + " уже был обработан, существует ошибка целостности базы!", 3);
					razdelAnalitics.Add(s, spm_objects_common[specs[s]].id);

					errorOnLoadingSpec = true;
				}
			}

			//создаем список экземпляров из списка элементов
			for (int e = 1; e < metkas.Count; e++)
			{
				int elem_id_analog = nrans[e];
				//тут костыль, или это признак того, что обработка ошибки шла успешно
				if (razdelAnalitics.ContainsKey(nrans[e]))
					elem_id_analog = razdelAnalitics[nrans[e]];

				c_TreeStructObject TheObj = new c_TreeStructObject(elem_id_analog, predsdsds[e], names[e]);
				TheObj.metka = metkas[e];
				TheObj.resh = reshes[e];
				TheObj.sled = slesdsds[e];
				TheObj.sppred = specpredsds[e];
				TheObj.spsled = specslesdsds[e];
				TheObj.telo = telos[e];
				TheObj.type = types[e];

				spm_objects.Add(TheObj);
				ST_exemplar_elem_id_TO_par_values.Add(new List<int>());
				ST_exemplar_elem_id_TO_properties.Add(new List<int>());
				ST_analog_elem_id_TO_exemplar_ids[elem_id_analog].Add(e);
				ST_exemplar_elem_id_TO_ms_ids.Add(new List<int>());
			}
			if (errorOnLoadingSpec)
			{
				NRAN_on_Error = nrans;
			}

			Message("--Сформировали элементы (" + spm_objects_common.Count + " аналогов, " + spm_objects.Count + " экземпляров)", 85);
			//0 элемент = 0
			metkas = new List<string>(); metkas.TrimExcess();
			names = new List<string>(); names.TrimExcess();
			reshes = new List<int>(); reshes.TrimExcess();
			specs = new List<string>(); specs.TrimExcess();
			byST = new List<s_utils.ST>(); byST.TrimExcess();
			telos = new List<char>(); telos.TrimExcess();
			types = new List<char>(); types.TrimExcess();
			predsdsds = new List<int>(); predsdsds.TrimExcess();
			slesdsds = new List<int>(); slesdsds.TrimExcess();
			specpredsds = new List<int>(); specpredsds.TrimExcess();
			specslesdsds = new List<int>(); specslesdsds.TrimExcess();

			System.GC.Collect();

			Message("Конец метода чтения разделов с данными по элементам", 80);
		}

		public void saveElemToSPB(string filename)
		{
			Message("Начало метода записи разделов с данными по элементам", 81);
			vsegmCS.TSegmBase tpfbz = null;
			vsegmCS.VBaz.baz_wklbz(ref tpfbz, 4, filename);

			//вспомогательные элементы
			int ADANsize = s_utils.getRazdelItemSize("ADAN", tpfbz);
			int SPECsizetemscount = s_utils.getRazdelItemSize("SPEC", tpfbz);
			int KOLANitemscount = s_utils.getRazdelItemSize("kolAN", tpfbz);
			int NOMSTMitemscount = s_utils.getRazdelItemSize("NOMSTM", tpfbz);
			int KWELitemscount = s_utils.getRazdelItemSize("KWEL", tpfbz);

			int redizescount = (spm_objects_common.Count - 1) * ADANsize;
			var ADANgs = new byte[redizescount];
			int redizescount_total = 0;

			var SPECgs = new byte[(spm_objects_common.Count - 1) * SPECsizetemscount];
			int currentpositio_n2 = 0;

			var KOLgs = new byte[(spm_objects_common.Count - 1) * KOLANitemscount];
			int currentposiitoonnn = 0;

			var NOMSgs = new byte[(spm_objects_common.Count - 1) * NOMSTMitemscount];
			int currentpositon3 = 0;

			var KWELSs = new byte[(spm_objects_common.Count - 1) * KWELitemscount];
			int currentpsoittons = 0;

			for (int i = 1; i < spm_objects_common.Count; i++)
			{
				int adan_id = spm_objects_common[ST_id_to_spec[i]].id_of_first_examplar;
				i_Element TheElem = GetElem(adan_id);
				// ADAN ======================================================================
				var tempgg = System.BitConverter.GetBytes(adan_id);
				redizescount_total = s_utils.copyByteArrayToByteArray(tempgg, ADANgs, ADANsize, redizescount_total);
				// SPEC ======================================================================
				var tempbyStowk = System.Text.Encoding.GetEncoding(1251).GetBytes(s_utils.fillStringWithSpaces(spm_objects_common[ST_id_to_spec[i]].spec, SPECsizetemscount));
				currentpositio_n2 = s_utils.copyByteArrayToByteArray(tempbyStowk, SPECgs, tempbyStowk.Length, currentpositio_n2);
				// KOLAN =====================================================================
				var tempKol = System.BitConverter.GetBytes(spm_objects_common[ST_id_to_spec[i]].kolAN);
				currentposiitoonnn = s_utils.copyByteArrayToByteArray(tempKol, KOLgs, KOLANitemscount, currentposiitoonnn);
				// NOMSTM ====================================================================
				var tempBytes = System.BitConverter.GetBytes(spm_objects_common[ST_id_to_spec[i]].nomstm);
				currentpositon3 = s_utils.copyByteArrayToByteArray(tempBytes, NOMSgs, NOMSTMitemscount, currentpositon3);
				// KWEL ======================================================================
				var tempbO = System.BitConverter.GetBytes(TheElem.AchildID.Count);
				currentpsoittons = s_utils.copyByteArrayToByteArray(tempbO, KWELSs, KWELitemscount, currentpsoittons);

			}
			vsegmCS.VBaz.bbb_zapbzb(tpfbz, "ADAN", 1, redizescount_total, ADANgs);
			ADANgs = new byte[0]; //костыль - освобождает память
			Message("-Записали ADAN (" + redizescount_total + " байт, " + redizescount_total / ADANsize + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(tpfbz, "SPEC", 1, currentpositio_n2, SPECgs);
			SPECgs = new byte[0]; //костыль - освобождает память
			Message("-Записали SPEC (" + currentpositio_n2 + " байт, " + currentpositio_n2 / SPECsizetemscount + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(tpfbz, "NOMSTM", 1, currentpositon3, NOMSgs);
			NOMSgs = new byte[0]; //костыль - освобождает память
			Message("-Записали NOMSTM (" + currentpositon3 + " байт, " + currentpositon3 / NOMSTMitemscount + " элементов)", 85);
			try
			{
				vsegmCS.VBaz.bbb_zapbzb(tpfbz, "kolAN", 1, currentposiitoonnn, KOLgs);
				KOLgs = new byte[0]; //костыль - освобождает память
				Message("-Записали kolAN (" + currentposiitoonnn + " байт, " + currentposiitoonnn / KOLANitemscount + " элементов)", 85);
			}
			catch (Exception) { Message("- !!! Ошибка записи kolAN !!!", 10); }

			vsegmCS.VBaz.bbb_zapbzb(tpfbz, "KWEL", 1, currentpsoittons, KWELSs);
			KWELSs = new byte[0]; //костыль - освобождает память
			Message("-Записали KWEL (" + currentpsoittons + " байт, " + currentpsoittons / KWELitemscount + " элементов)", 85);

			// ispAN ====================================================================================
			int ispanitemscount = s_utils.getRazdelItemSize("ispAN", tpfbz);
			var hpas = new List<int>();
			hpas.AddRange(CountIspAN(GetListNRAN()));
			var countsdsds = new byte[hpas.Count * ispanitemscount];
			int positon223 = 0;
			for (int i_ = 0; i_ < hpas.Count; i_++)
			{
				var temp = System.BitConverter.GetBytes(hpas[i_]);
				positon223 = s_utils.copyByteArrayToByteArray(temp, countsdsds, ispanitemscount, positon223);
			}
			hpas.Clear();	hpas.TrimExcess();
			vsegmCS.VBaz.bbb_zapbzb(tpfbz, "ispAN", 1, positon223, countsdsds);	countsdsds = new byte[0];	//костыль - освобождает память
			Message("-Записали ispAN (" + positon223 + " байт, " + positon223 / ispanitemscount + " элементов)", 85);

			System.GC.Collect();
			// остальные .bz

			//получим информацию о том, где находятся ссылки
			int NRAN_size = s_utils.getRazdelItemSize("NRAN", tpfbz);
			int METEL_size = s_utils.getRazdelItemSize("METEL", tpfbz);
			int SLED_size = s_utils.getRazdelItemSize("SLED", tpfbz);
			int PRED_size = s_utils.getRazdelItemSize("PRED", tpfbz);
			int SPSLED_size = s_utils.getRazdelItemSize("SPSLED", tpfbz);
			int SPPRED_size = s_utils.getRazdelItemSize("SPPRED", tpfbz);

			byte[] NRAN_bytes = new byte[GetElemCount() * NRAN_size];
			int NRAN_position = 0;
			byte[] METEL_bytes = new byte[GetElemCount() * METEL_size];
			int METEL_position = 0;
			byte[] SLED_bytes = new byte[GetElemCount() * SLED_size];
			int SLED_position = 0;
			byte[] PRED_bytes = new byte[GetElemCount() * PRED_size];
			int PRED_position = 0;
			byte[] SPSLED_bytes = new byte[GetElemCount() * SPSLED_size];
			int SPSLED_position = 0;
			byte[] SPPRED_bytes = new byte[GetElemCount() * SPPRED_size];
			int SPPRED_position = 0;

			List<string> telernames = new List<string>();
			for (int i = 1; i < GetElemCount(); i++)
			{ telernames.Add(GetElem(i).name); }
			byte[] NAME_bytes_without_size = new byte[s_utils.countLettersInListOfString(telernames)];
			int NAME_position_without_size = 0;
			telernames.Clear();	telernames.TrimExcess();
			int STNAM_size = s_utils.getRazdelItemSize("STNAM", tpfbz);
			byte[] STNAM_bytes = new byte[GetElemCount() * STNAM_size];
			int STNAM_position = 0;

			int TIP_size = s_utils.getRazdelItemSize("TIP", tpfbz);
			int TELO_size = s_utils.getRazdelItemSize("TELO", tpfbz);
			int RESH_size = s_utils.getRazdelItemSize("RESH", tpfbz);
			byte[] TIP_bytes = new byte[GetElemCount() * TIP_size];
			int TIP_position = 0;
			byte[] TELO_bytes = new byte[GetElemCount() * TELO_size];
			int TELO_position = 0;
			byte[] RESH_bytes = new byte[GetElemCount() * RESH_size];
			int RESH_position = 0;

			int STNAM_globalStringCounter = 1;
			for (int elem = 1; elem < this.GetElemCount(); elem++)
			{
				i_Element npc_elem = GetElem(elem);
				// NRAN ======================================================================
				var NRAN_bytestemp = System.BitConverter.GetBytes(npc_elem.id_analog);
				NRAN_position = s_utils.copyByteArrayToByteArray(NRAN_bytestemp, NRAN_bytes, NRAN_size, NRAN_position);
				// METEL =====================================================================
				var METEL_bytesnamestemp = System.Text.Encoding.GetEncoding(1251).GetBytes(s_utils.fillStringWithSpaces(npc_elem.metka, METEL_size));
				METEL_position = s_utils.copyByteArrayToByteArray(METEL_bytesnamestemp, METEL_bytes, METEL_bytesnamestemp.Length, METEL_position);
				// SLED ======================================================================
				var SLED_bytessledsectiontemp = System.BitConverter.GetBytes(npc_elem.sled);
				SLED_position = s_utils.copyByteArrayToByteArray(SLED_bytessledsectiontemp, SLED_bytes, SLED_size, SLED_position);
				// PRED ======================================================================
				var PRED_bytessledsectiontemp = System.BitConverter.GetBytes(npc_elem.pred);
				PRED_position = s_utils.copyByteArrayToByteArray(PRED_bytessledsectiontemp, PRED_bytes, PRED_size, PRED_position);
				// SPSLED ====================================================================
				var SPSLED_bytessledsectiontemp = System.BitConverter.GetBytes(npc_elem.spsled);
				SPSLED_position = s_utils.copyByteArrayToByteArray(SPSLED_bytessledsectiontemp, SPSLED_bytes, SPSLED_size, SPSLED_position);
				// SPPRED ====================================================================
				var SPPRED_bytessledsectiontemp = System.BitConverter.GetBytes(npc_elem.sppred);
				SPPRED_position = s_utils.copyByteArrayToByteArray(SPPRED_bytessledsectiontemp, SPPRED_bytes, SPPRED_size, SPPRED_position);
				// NAME ======================================================================
				var NAME_bytes_without_size_simple = System.Text.Encoding.GetEncoding(1251).GetBytes(npc_elem.name);
				var NAME_bytes_without_size_length = System.BitConverter.GetBytes(npc_elem.name.Length);
				var NAME_bytes_without_size_position = System.BitConverter.GetBytes(STNAM_globalStringCounter);
				STNAM_globalStringCounter = STNAM_globalStringCounter + npc_elem.name.Length;

				NAME_position_without_size = s_utils.copyByteArrayToByteArray(NAME_bytes_without_size_simple, NAME_bytes_without_size, NAME_bytes_without_size_simple.Length, NAME_position_without_size);
				STNAM_position = s_utils.copyByteArrayToByteArray(NAME_bytes_without_size_length, STNAM_bytes, 4, STNAM_position);
				STNAM_position = s_utils.copyByteArrayToByteArray(NAME_bytes_without_size_position, STNAM_bytes, 4, STNAM_position);
				// TIP =======================================================================
				var TIP_bytesstemp = System.Text.Encoding.GetEncoding(1251).GetBytes(npc_elem.type.ToString() ?? "");
				TIP_position = s_utils.copyByteArrayToByteArray(TIP_bytesstemp, TIP_bytes, TIP_size, TIP_position);
				// TELO ======================================================================
				var TELO_bytesstemp = System.Text.Encoding.GetEncoding(1251).GetBytes(npc_elem.telo.ToString());
				TELO_position = s_utils.copyByteArrayToByteArray(TELO_bytesstemp, TELO_bytes, TELO_size, TELO_position);
				// RESH ======================================================================
				var RESH_bytestemp = System.BitConverter.GetBytes(npc_elem.resh);
				RESH_position = s_utils.copyByteArrayToByteArray(RESH_bytestemp, RESH_bytes, RESH_size, RESH_position);
			}
			vsegmCS.VBaz.bbb_zapbzb(tpfbz, "NRAN", 1, NRAN_position, NRAN_bytes);
			NRAN_bytes = new byte[0];
			Message("-Записали NRAN (" + NRAN_position + " байт, " + NRAN_position / NRAN_size + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(tpfbz, "METEL", 1, METEL_position, METEL_bytes);
			METEL_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали METEL (" + METEL_position + " байт, " + METEL_position / METEL_size + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(tpfbz, "SLED", 1, SLED_position, SLED_bytes);
			SLED_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали SLED (" + SLED_position + " байт, " + SLED_position / SLED_size + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(tpfbz, "PRED", 1, PRED_position, PRED_bytes);
			PRED_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали PRED (" + PRED_position + " байт, " + PRED_position / PRED_size + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(tpfbz, "SPSLED", 1, SPSLED_position, SPSLED_bytes);
			SPSLED_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали SPSLED (" + SPSLED_position + " байт, " + SPSLED_position / SPSLED_size + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(tpfbz, "SPPRED", 1, SPPRED_position, SPPRED_bytes);
			SPPRED_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали SPPRED (" + SPPRED_position + " байт, " + SPPRED_position / SPPRED_size + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(tpfbz, "NAME", 1, NAME_position_without_size, NAME_bytes_without_size);
			NAME_bytes_without_size = new byte[0]; //костыль - освобождает память
			Message("-Записали NAME (" + NAME_position_without_size + "" + " байт)", 85);
			vsegmCS.VBaz.bbb_zapbzb(tpfbz, "STNAM", 1, STNAM_position, STNAM_bytes);
			STNAM_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали STNAM (" + STNAM_position + " байт, " + STNAM_position / STNAM_size + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(tpfbz, "TIP", 1, TIP_position, TIP_bytes);
			TIP_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали TIP (" + TIP_position + " байт, " + TIP_position / TIP_size + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(tpfbz, "TELO", 1, TELO_position, TELO_bytes);
			TELO_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали TELO (" + TELO_position + " байт, " + TELO_position / TELO_size + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(tpfbz, "RESH", 1, RESH_position, RESH_bytes);
			RESH_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали RESH (" + RESH_position + " байт, " + RESH_position / RESH_size + " элементов)", 85);

			int ELRESH_size = s_utils.getRazdelItemSize("ELRESH", tpfbz);
			byte[] ELRESH_bytes = new byte[GetElemCount() * ELRESH_size];
			int ELRESH_position = 0;
			for (int elem = 1; elem < this.GetElemCount(); elem++)
			{
				i_Element npc_elem = GetElem(elem);
				if (npc_elem.resh > 0)
				{
					var ELRESH_bytessizesizestemp = System.BitConverter.GetBytes(npc_elem.resh);
					ELRESH_position = s_utils.copyByteArrayToByteArray(ELRESH_bytessizesizestemp, ELRESH_bytes, ELRESH_size, ELRESH_position);
				}
			}
			vsegmCS.VBaz.bbb_zapbzb(tpfbz, "ELRESH", 1, ELRESH_position, ELRESH_bytes);
			ELRESH_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали ELRESH (" + ELRESH_position + " байт, " + ELRESH_position / ELRESH_size + " элементов)", 85);

			int POSLED_size = s_utils.getRazdelItemSize("POSLED", tpfbz);
			byte[] POSLED_bytes = new byte[internal_POSLED.Count * POSLED_size];
			int POSLED_position = 0;
			for (int i = 1; i < internal_POSLED.Count; i++)
			{
				var POSLED_bytestemp = System.BitConverter.GetBytes(internal_POSLED[i]);
				POSLED_position = s_utils.copyByteArrayToByteArray(POSLED_bytestemp, POSLED_bytes, POSLED_size, POSLED_position);
			}
			vsegmCS.VBaz.bbb_zapbzb(tpfbz, "POSLED", 1, POSLED_position, POSLED_bytes);
			POSLED_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали POSLED (" + POSLED_position + " байт, " + POSLED_position / POSLED_size + " элементов)", 85);

			vsegmCS.VBaz.baz_wykbz(tpfbz);  // закрываем выходную секцию
			System.GC.Collect();

			Message("Конец метода записи разделов с данными по элементам", 80);
		}


		public string statGet()
		{

			string stat = "";
			{
				stat += "---ST_id_to_spec (total=" + ST_id_to_spec.Count + ")" + Environment.NewLine;
				stat += "i\tvalue" + Environment.NewLine;
				for (int i = 0; i < ST_id_to_spec.Count; i++)
					stat += i + "\t" + ST_id_to_spec[i] + Environment.NewLine;

				stat += Environment.NewLine;
			}

			{
				stat += "---spm_objects_common (total=" + spm_objects_common.Count + ")" + Environment.NewLine;
				stat += "i\tid\tid_of_first_examplar\tnomstm\tspec" + Environment.NewLine;
				for (int i = 0; i < spm_objects_common.Count; i++)
					stat += i
						+ "\t" + spm_objects_common[ST_id_to_spec[i]].id
						+ "\t" + spm_objects_common[ST_id_to_spec[i]].id_of_first_examplar
						+ "\t" + spm_objects_common[ST_id_to_spec[i]].nomstm
						+ "\t" + spm_objects_common[ST_id_to_spec[i]].spec + Environment.NewLine;

				stat += Environment.NewLine;
			}

			{
				stat += "---spm_objects (total=" + spm_objects.Count + ")" + Environment.NewLine;
				stat += "i\tmetka\tname\tnran\tpred\tsled\tsppred\tspsled\tresh\ttelo\ttype" + Environment.NewLine;
				for (int i = 0; i < spm_objects.Count; i++)
					stat += i
						+ "\t" + spm_objects[i].metka
						+ "\t" + spm_objects[i].name
						+ "\t" + spm_objects[i].nran
						+ "\t" + spm_objects[i].pred
						+ "\t" + spm_objects[i].sled
						+ "\t" + spm_objects[i].sppred
						+ "\t" + spm_objects[i].spsled
						+ "\t" + spm_objects[i].resh
						+ "\t" + spm_objects[i].telo
						+ "\t" + spm_objects[i].type + Environment.NewLine;

				stat += Environment.NewLine;
			}

			{
				stat += "---ST_analog_elem_id_TO_exemplar_ids (total=" + ST_analog_elem_id_TO_exemplar_ids.Count + ")" + Environment.NewLine;
				stat += "i\tj" + Environment.NewLine;
				for (int i = 0; i < ST_analog_elem_id_TO_exemplar_ids.Count; i++)
				{
					stat += i + Environment.NewLine;
					for (int j = 0; j < ST_analog_elem_id_TO_exemplar_ids[i].Count; j++)
						stat += "\t" + ST_analog_elem_id_TO_exemplar_ids[i][j] + Environment.NewLine;
				}
				stat += Environment.NewLine;
			}

			{
				stat += "---ST_analog_elem_id_TO_par_idens (total=" + ST_analog_elem_id_TO_par_idens.Count + ")" + Environment.NewLine;
				stat += "i\tj" + Environment.NewLine;
				for (int i = 0; i < ST_analog_elem_id_TO_par_idens.Count; i++)
				{
					stat += i + Environment.NewLine;
					for (int j = 0; j < ST_analog_elem_id_TO_par_idens[i].Count; j++)
						stat += "\t" + ST_analog_elem_id_TO_par_idens[i][j] + Environment.NewLine;
				}
				stat += Environment.NewLine;
			}

			{
				stat += "---ST_analog_elem_id_TO_formula_ids (total=" + ST_analog_elem_id_TO_formula_ids.Count + ")" + Environment.NewLine;
				stat += "i\tj" + Environment.NewLine;
				for (int i = 0; i < ST_analog_elem_id_TO_formula_ids.Count; i++)
				{
					stat += i + Environment.NewLine;
					for (int j = 0; j < ST_analog_elem_id_TO_formula_ids[i].Count; j++)
						stat += "\t" + ST_analog_elem_id_TO_formula_ids[i][j] + Environment.NewLine;
				}
				stat += Environment.NewLine;
			}



			{
				stat += "---ST_exemplar_elem_id_TO_par_values (total=" + ST_exemplar_elem_id_TO_par_values.Count + ")" + Environment.NewLine;
				stat += "i\tj" + Environment.NewLine;
				for (int i = 0; i < ST_exemplar_elem_id_TO_par_values.Count; i++)
				{
					stat += i + Environment.NewLine;
					for (int j = 0; j < ST_exemplar_elem_id_TO_par_values[i].Count; j++)
						stat += "\t" + ST_exemplar_elem_id_TO_par_values[i][j] + Environment.NewLine;
				}
				stat += Environment.NewLine;
			}
			return stat;
		}

		#endregion
		#region Секция - делегаты
		#region m_ElemMng
		//нужно защищать у тех, кто подключен к событию
		public delegate List<int> eNeededInitializeParValuesDelegate(List<int> par_analog_ids);
		public delegate int eNeededAddingParDelegate(int elem_id, string p_name, string p_value, int p_type, string p_comment, int p_wwpar, bool p_control, bool sameDefault);
		public delegate int eNeededDeletingParDelegate(int elem_exemplar_id, int par_id, bool force_link);
		public delegate int eNeededDeletingForDelegate(int formula_id);
		public delegate int eNeededAddingForDelegate(int elem_id, string formula);
		public delegate void eNeededAddingKonturDelegate(int elem_id, string metka, string name, string group_name, bool value_kontur, bool value_savkon, bool value_svkntr);
		public delegate int eNeededAddingMSDelegate(int elem_id, int id_from, int id_to);
		public delegate SParDictionary<string, int> eNeededParDictDelegate(List<int> par_ids);
		public delegate List<i_Formula> eNeededFormulsListDelegate(int elem_id);
		public delegate List<int> eNeededTsepListDelegate(int nomstm_id);
		public delegate void eNeedToDeleteParValueDelegate(int par_value_id);
		public delegate void eNeedToDeleteParIdenDelegate(int par_iden_id);
		public delegate void eNeedToDeleteFormulaDelegate(int formula_id);
		public delegate void eNeedToDeleteKonturDelegate(int kontur_id);
		public delegate void eNeedToDeleteMSDelegate(int ms_id);

		//нужно чтобы просто посылать свои сообщения наружу
		public delegate void eWhantToSayDelegate(string message);
		//т.к. система не должна знать, что такое SData, то пересылаем запрос системе, а она взаимодейтсивует с SData через его ссылку
		public delegate SData eWhantGetSDataDelegate();
		#endregion
		#endregion
	}
}
