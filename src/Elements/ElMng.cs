/*
 * Keeps an in-memory tree of element exemplars and the analogs they share, and reads and writes
 * both from the sectioned base files handled by vsegmCS.VBaz. Exemplars live in spm_objects and
 * are linked by integer ids (first child, next and previous sibling, parent). Each distinct spec
 * string becomes one analog, held in spm_objects_common and ST_id_to_spec, and the ST_* lists
 * attach parameter, formula, contour and MS ids by exemplar or analog index. Index 0 of every
 * table is a placeholder, so real ids start at 1. Related records are owned elsewhere and reached
 * through events, and deletions shift every stored id above the removed one down by one so all
 * lists stay dense.
 */
using System;
using System.Collections.Generic;
using SData.Utilities;
using vsegmCS;
using System.Text;

namespace SData
{
	/// <summary>
	/// Every list indexed by exemplar id (spm_objects and the ST_exemplar_* tables) must hold one
	/// entry per exemplar, and every list indexed by analog id (ST_id_to_spec and the ST_analog_*
	/// tables) one entry per analog. spm_objects_common must hold as many keys as ST_id_to_spec.
	/// AddElem, _DelElemSingle and loadElemFromSPB grow or shrink these tables together, and
	/// several loops index one table by the count of another.
	/// </summary>
	[Serializable]
	public class m_ElemMng
	{
		#region Свойства
		/// <summary>
		/// Raised by one in each AddElem call; the deletion code here does not lower it.
		/// </summary>
		public int global_count { get; set; }
		/// <summary>
		/// Id the next new analog receives. It starts at 1 and moves in step with
		/// ST_id_to_spec.Count: it grows for each new spec in AddElem or loadElemFromSPB and
		/// shrinks when the last exemplar of an analog is deleted.
		/// </summary>
		public int last_nran_id { get; set; }
		/// <summary>
		/// Exemplars indexed by exemplar id, with entry 0 as the root placeholder. Each entry's
		/// nran is its analog id, and pred is used as the parent. sled, spsled and sppred form the
		/// child and sibling chains, which every walk ends at a value of 0 or below.
		/// </summary>
		public List<c_TreeStructObject> spm_objects { get; set; }
		/// <summary>
		/// Analogs keyed by spec string. Each value carries its own id, spec, first exemplar id,
		/// nomstm and kolAN. The placeholder key added by the constructor has id 0.
		/// </summary>
		public Dictionary<string, c_Object_common> spm_objects_common { get; set; }

		/// <summary>
		/// Reverse lookup from analog id to the spec key in spm_objects_common; the list position
		/// is the analog id.
		/// </summary>
		public List<string> ST_id_to_spec { get; set; }
		/// <summary>
		/// Several nomstm ids may point at one analog. When an analog is deleted, entries pointing
		/// at it are removed and entries pointing at higher analog ids drop by one.
		/// </summary>
		public Dictionary<int, int> ST_NomStMod_id_TO_analog_elem_id { get; set; } //nomstm_id -> elem_id
		/// <summary>
		/// Exemplar ids of each analog, in the order they were added. GetElem with byAnalogID takes
		/// the first entry, and the number of positive entries decides whether a deletion also
		/// removes the analog.
		/// </summary>
		public List<List<int>> ST_analog_elem_id_TO_exemplar_ids { get; set; }
		/// <summary>
		/// Parameter identifier ids shared by all exemplars of an analog, while the values live per
		/// exemplar in the next table. Deleted ids can leave 0 entries here until
		/// FixST_exemplarANDanalog_elem_id_TO_par_values_nullValues strips them.
		/// </summary>
		public List<List<int>> ST_analog_elem_id_TO_par_idens { get; set; }
		/// <summary>
		/// Parameter value ids per exemplar. _GetElem passes this row to eNeededParDict, and
		/// GetElemIdByParId searches these rows.
		/// </summary>
		public List<List<int>> ST_exemplar_elem_id_TO_par_values { get; set; }
		/// <summary>
		/// Contour ids per exemplar, filled by SetPropertyIDToElemByExemplarID and released through
		/// eNeedToDeleteKontur when the exemplar is deleted.
		/// </summary>
		public List<List<int>> ST_exemplar_elem_id_TO_properties { get; set; } 
		/// <summary>
		/// Formula ids per analog, shared by every exemplar of that analog.
		/// </summary>
		public List<List<int>> ST_analog_elem_id_TO_formula_ids { get; set; }
		/// <summary>
		/// MS ids per exemplar, released through eNeedToDeleteMS when the exemplar is deleted.
		/// </summary>
		public List<List<int>> ST_exemplar_elem_id_TO_ms_ids { get; set; }

		/// <summary>
		/// Raw POSLED section. loadElemFromSPB replaces it with a placeholder 0 followed by the
		/// file values, and saveElemToSPB writes back everything after that placeholder.
		/// </summary>
		public List<int> internal_POSLED { get; set; }
		/// <summary>
		/// Verbosity threshold for Message: a message is passed on only when its level is not above
		/// this value. The default of 0 therefore hides every message this class raises, since all
		/// of them use levels 3 to 85.
		/// </summary>
		public int urgent_level { get; set; }
		/// <summary>
		/// Set when loadElemFromSPB meets the same spec twice; the next GetListNRAN call consumes
		/// it and clears it.
		/// </summary>
		public bool errorOnLoadingSpec { get; set; }
		/// <summary>
		/// Analog numbers exactly as read from the NRAN section, with a leading 0. They are kept
		/// only after a loading error, so that the next GetListNRAN returns them instead of the
		/// renumbered values.
		/// </summary>
		public List<int> NRAN_on_Error { get; set; }
		/// <summary>
		/// Selects how the int passed to GetElem(int, GetElemHint) is interpreted.
		/// </summary>
		public enum GetElemHint { byExemplarID, byAnalogID, byNomStModID };

		#endregion
		#region SetGet
		/// <summary>
		/// Finds the analog of the given exemplar and returns that analog's stored exemplar list
		/// itself rather than a copy, so edits made by the caller change this manager's table. The
		/// list includes elem_exemplar_id.
		/// </summary>
		public List<int> GetElemExemplarIDsList(int elem_exemplar_id)
		{
			int ElemAnID = spm_objects[elem_exemplar_id].nran;
			return ST_analog_elem_id_TO_exemplar_ids[ElemAnID];
		}

		/// <summary>
		/// Numbers the children of parent_id by their position in the sibling chain, starting at 1.
		/// Walking sled and then spsled, a parent whose children are 12, 15 and 20 yields {1:12,
		/// 2:15, 3:20}. Local ids therefore shift whenever a sibling is added or removed.
		/// </summary>
		public Dictionary<int, int> GetDictLocalElemIDtoGlobalID(int parent_id)
		{

			Dictionary<int, int> dict = new Dictionary<int, int>();
			int Id = 1; //потому что локального Id=0 не бывает, в этом Id=1 для аналога sled
			// Each step calls GetElem, which builds a complete i_Element and queries the attached
			// handlers, so the cost per child includes that work.
			for (int i = GetElem(parent_id).sled; i > 0; i = GetElem(i).spsled)
			{
				dict.Add(Id, i);
				Id++;
			}
			return dict;
		}

		/// <summary>
		/// Keyed by global exemplar id, so siblings with the same label do not collide here, unlike
		/// in GetDictElemMetkatoLocalElemID.
		/// </summary>
		public Dictionary<int, string> GetDictElemIDtoElemMetka(int parent_id)
		{

			Dictionary<int, string> dict = new Dictionary<int, string>();
			for (int i = GetElem(parent_id).sled; i > 0; i = GetElem(i).spsled)
			{
				dict.Add(i, GetElem(i).metka);
			}
			return dict;
		}

		/// <summary>
		/// Uses the same 1-based numbering as GetDictLocalElemIDtoGlobalID, but maps each position
		/// to the child's metka label.
		/// </summary>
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

		/// <summary>
		/// Reverse of GetDictLocalElemIDtoElemMetka. When two children share a label, the first
		/// keeps it: labels A, B, A give {A:1, B:2}. Position 3 is still counted, so later children
		/// keep their true local ids.
		/// </summary>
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


		/// <summary>
		/// These accessors return the live tables themselves, so edits made through them change
		/// this manager's state.
		/// </summary>
		public List<List<int>> GetST_analog_elem_id_TO_par_idens() { return ST_analog_elem_id_TO_par_idens; }
		public List<List<int>> GetST_exemplar_elem_id_TO_par_values() { return ST_exemplar_elem_id_TO_par_values; }
		public List<List<int>> GetST_analog_elem_id_TO_formula_ids() { return ST_analog_elem_id_TO_formula_ids; }
		public List<List<int>> GetST_exemplar_elem_id_TO_ms_ids() { return ST_exemplar_elem_id_TO_ms_ids; }
		public List<List<int>> GetST_exemplar_elem_id_TO_properties() { return ST_exemplar_elem_id_TO_properties; }



		/// <summary>
		/// Builds the analog id of each exemplar, with the root's 0 at index 0. After a load that
		/// met duplicate specs, it instead hands back NRAN_on_Error, the file's own numbering, and
		/// clears the flag, so only the first call after such a load sees it. saveElemToSPB feeds
		/// this result to CountIspAN.
		/// </summary>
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

		/// <summary>
		/// Keeps analog parameter ids dense after identifier par_iden_id has been deleted. Matching
		/// entries become 0 and greater ones drop by one, so {3, 5, 8} becomes {3, 0, 7}. Row 0 is
		/// skipped. The zero pass must run before the decrement pass; otherwise a 6 would fall to 5
		/// and then be zeroed as if it were the deleted id.
		/// </summary>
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

		/// <summary>
		/// Applies the same zero-then-shift renumbering to the analog formula lists after
		/// formula_id is deleted. The RemoveAll in return_elem_eDeleting_For strips zeros left in
		/// these lists.
		/// </summary>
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

		/// <summary>
		/// Per-exemplar counterpart for parameter values, called by _DelElemSingle after each value
		/// is released. Rows start at 1, so the placeholder row is untouched.
		/// </summary>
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

		/// <summary>
		/// Strips the 0 markers left by the renumbering methods above, first from the per-exemplar
		/// value rows and then from the per-analog identifier rows. Each pass of an inner loop
		/// removes at most one 0, the first one left in its row, while the row shrinks under the
		/// index.
		/// </summary>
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

		/// <summary>
		/// Includes the root placeholder, so the real exemplars number one less; saveElemToSPB
		/// loops from 1 up to this count.
		/// </summary>
		public int GetElemCount()
		{
			return spm_objects.Count;
		}

		/// <summary>
		/// Also counts the placeholder analog.
		/// </summary>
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

		/// <summary>
		/// Prefixes the level in brackets, so level 3 with text T is sent as [3] T. Nothing is sent
		/// when no eWhantToSay handler is attached or the level is above urgent_level.
		/// </summary>
		private void Message(string message_text, int message_urgent_level)
		{
			if (eWhantToSay != null && message_urgent_level <= urgent_level)
				eWhantToSay("[" + message_urgent_level + "] " + message_text);
		}
		#endregion
		#region Constructor/Destructor
		/// <summary>
		/// Seeds index 0 of every table with a placeholder, so that real exemplar and analog ids
		/// start at 1 and 0 can mean no link. The placeholders are a root object, a common object
		/// under the key empty.root.spm, nomstm 0 mapped to analog 0, and an empty row in each ST
		/// table.
		/// </summary>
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

			// The first analog created will get id 1, which matches ST_id_to_spec.Count at this
			// point.
			last_nran_id = 1;

			urgent_level = 0;
			errorOnLoadingSpec = false;
			NRAN_on_Error = new List<int>();
		}
		#endregion
		#region Parameters
		/// <summary>
		/// The identifier id goes to the exemplar's analog, so every exemplar of that analog shares
		/// it, while the value id goes to this exemplar only. Each is added once, and a repeated id
		/// is ignored.
		/// </summary>
		public void SetParamIDsToElem(int elem_exemplar_id, int par_iden_id, int par_value_id)
		{
			int elemAID = spm_objects[elem_exemplar_id].nran;

			if (!ST_analog_elem_id_TO_par_idens[elemAID].Contains(par_iden_id))
				ST_analog_elem_id_TO_par_idens[elemAID].Add(par_iden_id);

			if (!ST_exemplar_elem_id_TO_par_values[elem_exemplar_id].Contains(par_value_id))
				ST_exemplar_elem_id_TO_par_values[elem_exemplar_id].Add(par_value_id);
		}

		/// <summary>
		/// Stores the formula on the exemplar's analog, so all of its exemplars see it. Unlike
		/// parameters, a repeated formula id is appended again.
		/// </summary>
		public void SetFormulaIDToElemByExemplarID(int elem_exemplar_id, int formula_id)
		{
			int elemAID = spm_objects[elem_exemplar_id].nran;
			ST_analog_elem_id_TO_formula_ids[elemAID].Add(formula_id);
		}

		/// <summary>
		/// No range check is made here or in SetMSIDToElemByExemplarID: elem_exemplar_id must
		/// already have a row, as created by AddElem or loadElemFromSPB.
		/// </summary>
		public void SetPropertyIDToElemByExemplarID(int elem_exemplar_id, int property_id)
		{
			ST_exemplar_elem_id_TO_properties[elem_exemplar_id].Add(property_id);
		}

		/// <summary>
		/// An analog id beyond the formula table is reported at level 3 and the formula is not
		/// attached.
		/// </summary>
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

		/// <summary>
		/// Records nomstm on the analog and points the nomstm back at it. Both branches leave the
		/// map entry for nomstm_id equal to elem_analog_id.
		/// </summary>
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
		/// <summary>
		/// eNeededInitializeParValues is invoked directly in AddElem, so it must be attached before
		/// AddElem reuses an existing analog. Most other request events fall back to -1, null or a
		/// level-9 message when no handler is attached.
		/// </summary>
		public event eNeededAddingParDelegate eNeededAddingPar;
		public event eNeededDeletingParDelegate eNeededDeletingPar;
		public event eNeededDeletingForDelegate eNeededDeletingFor;
		public event eNeededAddingForDelegate eNeededAddingFor;
		public event eNeededAddingKonturDelegate eNeededAddingKontur;
		public event eNeededAddingMSDelegate eNeededAddingMS;
		public event eNeededParDictDelegate eNeededParDict;
		public event eNeededFormulsListDelegate eNeededFormulsList;
		public event eNeededTsepListDelegate eNeededTsepList;
		/// <summary>
		/// _DelElemSingle raises these five deletion events one id at a time. Each id is passed
		/// before the renumbering that follows its removal.
		/// </summary>
		public event eNeedToDeleteParValueDelegate eNeedToDeleteParValue;
		public event eNeedToDeleteParIdenDelegate eNeedToDeleteParIden;
		public event eNeedToDeleteFormulaDelegate eNeedToDeleteFormula;
		public event eNeedToDeleteKonturDelegate eNeedToDeleteKontur;
		public event eNeedToDeleteMSDelegate eNeedToDeleteMS;

		////нужно чтобы просто посылать свои сообщения наружу
		public event eWhantToSayDelegate eWhantToSay;
		//т.к. система не должна знать, что такое SData, то пересылаем запрос системе, а она взаимодейтсивует с SData через его ссылку
		public event eWhantGetSDataDelegate eWhantGetSData;

		/// <summary>
		/// Answers an i_Element's request for the exemplars sharing its analog, by returning the
		/// stored list itself.
		/// </summary>
		private List<int> return_elem_eWhantToGetAllExemplarsIDs(int analog_elem_id)
		{
			return ST_analog_elem_id_TO_exemplar_ids[analog_elem_id];
		}

		/// <summary>
		/// Forwards contour creation from an i_Element. With no handler attached, nothing is
		/// created and nothing is logged.
		/// </summary>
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

		/// <summary>
		/// Returns -1 when no handler is attached; the formula and parameter add and delete
		/// forwarders below use the same convention.
		/// </summary>
		private int return_elem_eAdding_MS(int ElemID, int id_from, int id_to)
		{
			if (eNeededAddingMS != null)
				return eNeededAddingMS(ElemID, id_from, id_to);
			else
				return -1;
		}

		/// <summary>
		/// Yields null when no handler is attached.
		/// </summary>
		private SData return_elem_eWhantToGetSData()
		{
			if (eWhantGetSData != null)
				return eWhantGetSData();
			else
				return null;
		}

		/// <summary>
		/// Renames the spec of the exemplar's analog, which affects every exemplar sharing that
		/// analog. spm_objects_common and ST_id_to_spec are rekeyed together to keep them aligned.
		/// If new_spec already names an analog, nothing changes and a level-3 message is raised. In
		/// either case the analog's common object is returned.
		/// </summary>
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

		/// <summary>
		/// Maps nomstm to analog_elem_id, replacing any analog previously mapped to that nomstm.
		/// Unlike SetNomStModIDToElem, it leaves the analog's own nomstm field unchanged.
		/// </summary>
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

		/// <summary>
		/// After the handler runs, zero entries are removed from every analog's formula list, row 0
		/// included, and the handler's result is passed back.
		/// </summary>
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

		/// <summary>
		/// Forwards a parameter addition from an i_Element with all of its arguments unchanged.
		/// </summary>
		private int return_elem_eAdding_Par(int elem_id, string p_name, string p_value, int p_type, string p_comment, int p_wwpar, bool p_control, bool sameDefault)
		{
			if (eNeededAddingPar != null)
				return eNeededAddingPar(elem_id, p_name, p_value, p_type, p_comment, p_wwpar, p_control, sameDefault);
			else
				return -1;
		}

		/// <summary>
		/// Forwards a parameter deletion; force_link is passed through untouched.
		/// </summary>
		private int return_elem_eDeleting_Par(int elem_exemplar_id, int par_id, bool force_link)
		{
			if (this.eNeededDeletingPar != null)
				return this.eNeededDeletingPar(elem_exemplar_id, par_id, force_link);
			else
				return -1;
		}
        #endregion
        #region Элементы
        /// <summary>
        /// Appends a new exemplar under parent_id and returns its id, which is always the current
        /// end of spm_objects. special_name is the spec: an existing spec reuses that analog, while
        /// a new one creates an analog with id last_nran_id and this exemplar as its first. On a
        /// fresh manager, AddElem(a, X, 0) makes analog 1 and exemplar 1, and AddElem(b, X, 1)
        /// reuses analog 1 and returns exemplar 2.
        /// </summary>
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
                // New analog: last_nran_id equals the current ST_id_to_spec.Count, so the rows
                // appended below land at index ElemAnID.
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
            // Adds one new row to each per-exemplar table, keeping them indexed by the new
            // exemplar id.
            ST_exemplar_elem_id_TO_par_values.Add(new List<int>());
            ST_exemplar_elem_id_TO_properties.Add(new List<int>());
            ST_analog_elem_id_TO_exemplar_ids[ElemAnID].Add(new_id);
            ST_exemplar_elem_id_TO_ms_ids.Add(new List<int>());

            // GetElem returns null for parent_id 0 or any id outside spm_objects, and then no
            // child or sibling link is set. The parent's AchildID is read before the new exemplar
            // is linked, so it counts only the existing children.
            i_Element parent = GetElem(parent_id);
            i_Element TheElem = GetElem(new_id);
            if (parent != null)
            {
                int childs_count = parent.AchildID.Count;
                if (childs_count == 0)
                    parent.sled = new_id;
                // With children already present, the new exemplar goes after the last one. For
                // example, children 4 and 6 give 6.spsled = new_id and new.sppred = 6, while the
                // parent's sled stays on 4.
                if (childs_count > 0)
                {
                    GetElem(parent.AchildID[childs_count - 1]).spsled = new_id;
                    TheElem.sppred = parent.AchildID[childs_count - 1];
                }
            }
            // A resh equal to the exemplar's own id follows the same convention as SetInResh with
            // include_into_resh true. For a reused analog, the new exemplar's value row is then
            // filled from eNeededInitializeParValues, using the analog's shared identifier ids.
            TheElem.resh = new_id;

            //у существующего аналога параметры уже есть, нужны значения для нового экземпляра
            if (analog_exists)
                ST_exemplar_elem_id_TO_par_values[new_id].AddRange(eNeededInitializeParValues(ST_analog_elem_id_TO_par_idens[ElemAnID]));

            global_count += 1;
            return new_id;
        }

        /// <summary>
        /// Deletes the exemplar and its whole subtree, including all of their table rows.
        /// </summary>
        public void DelElem(int exemplar_elem_id)
        {
            _DelElem(exemplar_elem_id, false, false);
        }

        /// <summary>
        /// just_mark only unlinks the exemplars from their sibling chains, flags them as deleted
        /// and clears resh. Every table and id is left intact.
        /// </summary>
        public void DelElem(int exemplar_elem_id, bool just_mark)
        {
            _DelElem(exemplar_elem_id, just_mark, false);
        }

        /// <summary>
        /// donot_edit_brothers skips the sibling relinking and the flags. Combined with just_mark,
        /// only resh is cleared.
        /// </summary>
        public void DelElem(int exemplar_elem_id, bool just_mark, bool donot_edit_brothers)
        {
            _DelElem(exemplar_elem_id, just_mark, donot_edit_brothers);
        }

        /// <summary>
        /// Collects the subtree, sorts the ids and deletes from the highest down. Removing an id
        /// shifts only greater ids, so with {3, 7, 9} deleting 9, then 7, then 3 keeps every id
        /// still waiting in the list valid.
        /// </summary>
        private void _DelElem(int exemplar_elem_id, bool just_mark, bool donot_edit_brothers)
        {
            List<int> ids = get_Childs_ids(exemplar_elem_id);
            ids.Add(exemplar_elem_id);
            ids.Sort();
            //удаляем с конца, чтобы не сбивать номера еще не удаленных
            for (int i = ids.Count - 1; i >= 0; i--)
                _DelElemSingle(ids[i], just_mark, donot_edit_brothers);
        }

        /// <summary>
        /// Returns every descendant in depth-first order, each child followed by its own subtree.
        /// The root itself is not included, and an exemplar without children gives an empty list.
        /// </summary>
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

        /// <summary>
        /// Removes one exemplar and, when it is the last one of its analog, the analog too. The
        /// order matters: per-exemplar data is released and renumbered first, then the exemplar row
        /// is removed and every stored exemplar id above it drops by one. Only after that are the
        /// analog tables shortened; the parameter and formula tables are handled last, while they
        /// still sit at the old analog index.
        /// </summary>
        private void _DelElemSingle(int exemplar_elem_id, bool just_mark, bool donot_edit_brothers)
        {
            int ElemAnID = spm_objects[exemplar_elem_id].nran;
            c_Object_common TheCommon = spm_objects_common[ST_id_to_spec[ElemAnID]];
            string spec = ST_id_to_spec[ElemAnID];

            //последний ли это экземпляр данного аналога
            List<int> exemplars = new List<int>();
            // Only positive ids are counted, so leftover 0 markers do not hide that this is the
            // last exemplar: {0, 7} counts as one.
            foreach (int id in ST_analog_elem_id_TO_exemplar_ids[ElemAnID])
                if (id > 0) exemplars.Add(id);
            bool last_exemplar = exemplars.Count == 1;

            c_TreeStructObject TheObj = spm_objects[exemplar_elem_id];
            // Unlinks the exemplar from its sibling chain. Without a previous sibling it was the
            // first child, so the parent's sled moves to the next sibling. For siblings 4, 6 and
            // 9, removing 6 sets 4.spsled = 9 and 9.sppred = 4.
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
            // A resh of 0 is the excluded state, as in SetInResh with include_into_resh false.
            TheObj.resh = 0;

            // Marking stops here, before any table changes or ids shift.
            if (just_mark) return;

            // значения параметров ===================================================
            List<int> par_values = ST_exemplar_elem_id_TO_par_values[exemplar_elem_id];
            // par_values is the live row, and each Fix call renumbers it too, so the next id read
            // already reflects earlier removals. For example, [4, 6] becomes [0, 5] after the
            // first pass, and 5 is the id passed on next.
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
            // Removing the row moves every later exemplar's values down one index, matching the
            // renumbering of exemplar ids further below.
            ST_exemplar_elem_id_TO_par_values.RemoveAt(exemplar_elem_id);

            // контуры ===============================================================
            List<int> properties = ST_exemplar_elem_id_TO_properties[exemplar_elem_id];
            // Contours and MS ids follow the same pattern as parameter values; first_index 1 skips
            // the placeholder row.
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

            // From here on, exemplar ids above exemplar_elem_id are one too high.
            // FixIDsAfterDelete turns the deleted id into 0 in every analog's exemplar list, row 0
            // included, and lowers greater ids. Then the first 0 in this analog's list is removed.
            spm_objects.RemoveAt(exemplar_elem_id);
            FixIDsAfterDelete(ST_analog_elem_id_TO_exemplar_ids, exemplar_elem_id, 0);

            ST_analog_elem_id_TO_exemplar_ids[ElemAnID].Remove(0);
            // The first nonzero remaining entry becomes the analog's first exemplar; if none is
            // left, it becomes 0.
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

            // Other analogs' first-exemplar ids are shifted the same way, and one that pointed at
            // the deleted exemplar becomes 0.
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
                // Every tree link and resh of the remaining exemplars is renumbered. A link to the
                // deleted id becomes -1, which chain walks treat as an end, and greater ids drop
                // by one: with 5 deleted, a sled of 8 becomes 7. The equality test runs first, so
                // the -1 is not decremented.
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

            // While other exemplars remain, the analog survives unchanged.
            if (!last_exemplar) return;

            //удаляем аналог целиком
            ST_analog_elem_id_TO_exemplar_ids.RemoveAt(ElemAnID);
            // Analog removal: the exemplar list and spec entry go, and last_nran_id drops with
            // them. Exemplars of higher analogs get nran lowered by one. Common ids are then
            // renumbered over ST_id_to_spec, which no longer contains the removed spec.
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
            // The dictionary entry is dropped only after the renumbering loop, which can no longer
            // reach it through ST_id_to_spec.
            spm_objects_common.Remove(spec);
            // Iterates over a snapshot of the keys, so the loop body can remove entries and update
            // values without disturbing the enumeration.
            foreach (int nomstm in new List<int>(ST_NomStMod_id_TO_analog_elem_id.Keys))
            {
                if (ST_NomStMod_id_TO_analog_elem_id[nomstm] == ElemAnID) ST_NomStMod_id_TO_analog_elem_id.Remove(nomstm);
                else if (ST_NomStMod_id_TO_analog_elem_id[nomstm] > ElemAnID) ST_NomStMod_id_TO_analog_elem_id[nomstm] -= 1;
            }

            // идентификаторы параметров =============================================
            List<int> par_idens = ST_analog_elem_id_TO_par_idens[ElemAnID];
            // The parameter and formula rows still sit at ElemAnID because these tables have not
            // been shortened yet. Each identifier is released and renumbered across all analogs
            // before the row is removed.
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
            // Formula ids are released one by one, and then the analog's formula row is removed.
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

        /// <summary>
        /// Builds a fresh i_Element for an exemplar id, or returns null for ids outside 1 to
        /// Count-1.
        /// </summary>
        public i_Element GetElem(int id)
        {
            return _GetElem(id);
        }

        /// <summary>
        /// Resolves id according to the hint. A nomstm leads through its analog to that analog's
        /// first exemplar, an analog id takes the first entry of its exemplar list, and an exemplar
        /// id is used directly. Any failed lookup leaves the result null.
        /// </summary>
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

        /// <summary>
        /// local_id is the 1-based position among parent_id's children, as numbered by
        /// GetDictLocalElemIDtoGlobalID. A position past the last child gives null.
        /// </summary>
        public i_Element GetElem(int parent_id, int local_id)
        {
            Dictionary<int, int> dict = GetDictLocalElemIDtoGlobalID(parent_id);
            if (dict.ContainsKey(local_id))
                return _GetElem(dict[local_id]);
            else
                return null;
        }

        /// <summary>
        /// Returns the first exemplar of the analog with this spec, or null for an unknown spec or
        /// an analog whose first exemplar is 0.
        /// </summary>
        public i_Element GetElem(string spec)
        {
            i_Element TheElem = null;
            if (spm_objects_common.ContainsKey(spec))
                TheElem = _GetElem(spm_objects_common[spec].id_of_first_examplar);
            return TheElem;
        }

        /// <summary>
        /// Each call assembles a new i_Element: the child ids from walking sled and spsled, the
        /// parameter dictionary from eNeededParDict (null without a handler), formulas keyed by
        /// text, and tsep ids for the analog's nomstm. The element's events are then wired to this
        /// manager's return_elem_* handlers, so its requests come back here.
        /// </summary>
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

                // When two formulas share the same text, only the first id is kept: [(x+1, 4),
                // (x+1, 9)] gives {x+1: 4}.
                Dictionary<string, int> formulas = new Dictionary<string, int>();
                List<i_Formula> formulas_list = new List<i_Formula>();
                if (eNeededFormulsList != null)
                    formulas_list = eNeededFormulsList(ElemAnID);
                else
                    Message("Не установлен обработчик события eNeededFormulsList", 9);
                for (int i = 0; i < formulas_list.Count; i++)
                    if (!formulas.ContainsKey(formulas_list[i].formula))
                        formulas.Add(formulas_list[i].formula, formulas_list[i].id);

                // Tsep ids are requested by the analog's nomstm rather than by exemplar id;
                // without a handler the list stays empty.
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
        /// <summary>
        /// Scans the exemplar value rows in id order and returns the first exemplar holding ParId,
        /// or 0 when none does. Row 0, which is empty after construction, is scanned as well.
        /// </summary>
        public int GetElemIdByParId(int ParId)
        {
            int ElemId = 0;

            List<List<int>> exemplar_TO_par_values = GetST_exemplar_elem_id_TO_par_values();

            for (int i = 0; i < exemplar_TO_par_values.Count; i++)
            {
                if (exemplar_TO_par_values[i].Contains(ParId))
                {
                    ElemId = i;
                    break;
                }
            }

            return ElemId;
        }

        /// <summary>
        /// Sets resh to the exemplar's own id or to 0, then repeats for every descendant, so a
        /// whole subtree is included or excluded at once. An id not below spm_objects.Count is
        /// ignored.
        /// </summary>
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

        /// <summary>
        /// Moves one exemplar to another spec. If new_spec already names an analog, the exemplar's
        /// nran is pointed there, and the old spec's entry is dropped when its exemplar list has
        /// exactly one entry. If new_spec is unused and this is the sole exemplar, the analog is
        /// renamed in place. With new_spec unused and several exemplars, nothing changes.
        /// </summary>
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

        /// <summary>
        /// Removes an analog by spec from the dictionary and from the analog-indexed tables, then
        /// lowers nran for exemplars whose analog id was greater. ST_id_to_spec.Remove drops the
        /// first entry equal to common_spec.
        /// </summary>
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
            // first_index lets callers skip placeholder row 0: _DelElemSingle passes 1 for the
            // contour and MS tables and 0 for the analog exemplar lists. Zeroing runs before
            // shifting, so a shifted id cannot be mistaken for the deleted one: {2, 5, 6} with 5
            // deleted gives {2, 0, 5}.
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

        /// <summary>
        /// Counts exemplars per analog from a list of analog ids per exemplar, skipping index 0. It
        /// emits counts for analogs 1 to k, where k is the number of distinct ids. For example, [0,
        /// 1, 2, 1] groups into {1:[1,3], 2:[2]} and gives [2, 1]. With a gap, as in [0, 1, 3], id
        /// 2 is logged at level 10 and omitted, giving only [1].
        /// </summary>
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
        /// <summary>
        /// Fills the tables from the element sections of a base file. Each section is read whole
        /// into a local list that starts with a placeholder, so file record k lands at index k, in
        /// line with exemplar id k. Specs build the analogs first, then one exemplar is created per
        /// METEL record. The data is appended to the current tables, so the numbering matches the
        /// file only when the manager holds just its placeholders.
        /// </summary>
        public void loadElemFromSPB(string filename)
		{
			Message("Начало метода чтения разделов с данными по элементам", 81);
			//чтение ядра спецификации
			vsegmCS.TSegmBase baza = null;
			// The base is opened with the same mode argument saveElemToSPB uses, and it is closed
			// by baz_wykbz once the last section has been read.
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
			// kolAN is read inside its own try block. If the read fails, the error is logged at
			// level 10 and kols keeps only its placeholder, so the analogs then get no kolAN from
			// the file.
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
			int razdelbytescount_h = s_utils.getRazdelItemsCount("STNAM", baza) * razdelitemsize_h;
			List<s_utils.ST> byST = new List<s_utils.ST>();
			byST.AddRange(s_utils.getSTFromBinary(s_utils.getBytesFromSPBRazdel("STNAM", 1, razdelbytescount_h, baza)));
			Message("-Считали STNAM (" + razdelbytescount_h + " байт, " + razdelbytescount_h / razdelitemsize_h + " элементов)", 85);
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
			int razdelbytescount = s_utils.getRazdelItemsCount("NRAN", baza) * razdelitemsize;
			List<int> nrans = new List<int>();
			nrans.Add(0);
			nrans.AddRange(
					s_utils.getIntFromBinary
					(
						s_utils.getBytesFromSPBRazdel("NRAN", 1, razdelbytescount, baza)
					)
					);
			Message("-Считали NRAN (" + razdelbytescount + " байт, " + razdelbytescount / razdelitemsize + " элементов)", 85);
			//ADAN ==================================================================================
			razdelitemsize = s_utils.getRazdelItemSize("ADAN", baza);
			razdelbytescount = s_utils.getRazdelItemsCount("ADAN", baza) * razdelitemsize;
			List<int> ADANS = new List<int>();
			ADANS.Add(0);
			ADANS.AddRange(
					s_utils.getIntFromBinary
					(
						s_utils.getBytesFromSPBRazdel("ADAN", 1, razdelbytescount, baza)
					)
					);
			Message("-Считали ADAN (" + razdelbytescount + " байт, " + razdelbytescount / razdelitemsize + " элементов)", 85);
			//SLED ==================================================================================
			razdelitemsize = s_utils.getRazdelItemSize("SLED", baza);
			razdelbytescount = s_utils.getRazdelItemsCount("SLED", baza) * razdelitemsize;
			List<int> sleds = new List<int>();
			sleds.Add(0);
			sleds.AddRange(
					s_utils.getIntFromBinary
					(
						s_utils.getBytesFromSPBRazdel("SLED", 1, razdelbytescount, baza)
					)
					);
			Message("-Считали SLED (" + razdelbytescount + " байт, " + razdelbytescount / razdelitemsize + " элементов)", 85);
			//PRED ==================================================================================
			razdelitemsize = s_utils.getRazdelItemSize("PRED", baza);
			razdelbytescount = s_utils.getRazdelItemsCount("PRED", baza) * razdelitemsize;
			List<int> preds = new List<int>();
			preds.Add(0);
			preds.AddRange(
					s_utils.getIntFromBinary
					(
						s_utils.getBytesFromSPBRazdel("PRED", 1, razdelbytescount, baza)
					)
					);
			Message("-Считали PRED (" + razdelbytescount + " байт, " + razdelbytescount / razdelitemsize + " элементов)", 85);
			//SPSLED ==================================================================================
			razdelitemsize = s_utils.getRazdelItemSize("SPSLED", baza);
			razdelbytescount = s_utils.getRazdelItemsCount("SPSLED", baza) * razdelitemsize;
			List<int> spsleds = new List<int>();
			spsleds.Add(0);
			spsleds.AddRange(
					s_utils.getIntFromBinary
					(
						s_utils.getBytesFromSPBRazdel("SPSLED", 1, razdelbytescount, baza)
					)
					);
			Message("-Считали SPSLED (" + razdelbytescount + " байт, " + razdelbytescount / razdelitemsize + " элементов)", 85);
			//SPPRED ==================================================================================
			razdelitemsize = s_utils.getRazdelItemSize("SPPRED", baza);
			razdelbytescount = s_utils.getRazdelItemsCount("SPPRED", baza) * razdelitemsize;
			List<int> sppreds = new List<int>();
			sppreds.Add(0);
			sppreds.AddRange(
					s_utils.getIntFromBinary
					(
						s_utils.getBytesFromSPBRazdel("SPPRED", 1, razdelbytescount, baza)
					)
					);
			Message("-Считали SPPRED (" + razdelbytescount + " байт, " + razdelbytescount / razdelitemsize + " элементов)", 85);
			//RESH ==================================================================================
			razdelitemsize = s_utils.getRazdelItemSize("RESH", baza);
			razdelbytescount = s_utils.getRazdelItemsCount("RESH", baza) * razdelitemsize;
			List<int> reshes = new List<int>();
			reshes.Add(0);
			reshes.AddRange(
					s_utils.getIntFromBinary
					(
						s_utils.getBytesFromSPBRazdel("RESH", 1, razdelbytescount, baza)
					)
					);
			Message("-Считали RESH (" + razdelbytescount + " байт, " + razdelbytescount / razdelitemsize + " элементов)", 85);
			//POSLED ==================================================================================
			razdelitemsize = s_utils.getRazdelItemSize("POSLED", baza);
			razdelbytescount = s_utils.getRazdelItemsCount("POSLED", baza) * razdelitemsize;
			// internal_POSLED is replaced rather than appended to, so earlier POSLED content is
			// discarded.
			internal_POSLED = new List<int>();
			internal_POSLED.Add(0);
			internal_POSLED.AddRange(
					s_utils.getIntFromBinary
					(
						s_utils.getBytesFromSPBRazdel("POSLED", 1, razdelbytescount, baza)
					)
					);
			Message("-Считали POSLED (" + razdelbytescount + " байт, " + razdelbytescount / razdelitemsize + " элементов)", 85);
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

			// Maps the file's analog number, which is its SPEC position, to the id actually
			// assigned here; the two differ once a duplicate spec has been skipped.
			var nran_to_analog_id = new Dictionary<int, int>();

			//заполняем список аналогов id_analog->ST_id_to_spec
			//<-id_analog->id_first_examplar->first_exemplar.nran
			for (int s = 1; s < specs.Count; s++)
			{
				// A new spec gets the next dictionary position as its id. For SPEC A, B, A, C on a
				// fresh manager, A gets 1 and B gets 2; position 3 maps back to 1 and sets the
				// error flag; C gets id 3, so position 4 is remapped to 3.
				if (!spm_objects_common.ContainsKey(specs[s]))
				{
					int analog_id = spm_objects_common.Count;
					//заносим, совпадающих аналогов, соотв id_analog->id_exemplar
					var TheObj = new c_Object_common(analog_id, specs[s]);
					// The first exemplar comes from ADAN at the same file position, and kolAN is
					// taken only when that section yielded an entry for it.
					TheObj.id_of_first_examplar = ADANS[s];
					if (s < kols.Count)
						TheObj.kolAN = kols[s];
					spm_objects_common.Add(specs[s], TheObj);
					ST_id_to_spec.Add(specs[s]);

					ST_analog_elem_id_TO_exemplar_ids.Add(new List<int>());
					ST_analog_elem_id_TO_par_idens.Add(new List<int>());
					ST_analog_elem_id_TO_formula_ids.Add(new List<int>());
					last_nran_id++;
					nran_to_analog_id.Add(s, TheObj.id);
				}
				else
				{
					Message("Элемент с кодом " + specs[s] + " уже был обработан, существует ошибка целостности базы!", 3);
					nran_to_analog_id.Add(s, spm_objects_common[specs[s]].id);

					errorOnLoadingSpec = true;
				}
			}

			//создаем список экземпляров из списка элементов
			for (int e = 1; e < metkas.Count; e++)
			{
				// NRAN gives the file's analog number. When the map knows that number the assigned
				// id replaces it; otherwise the raw number is used as is.
				int elem_id_analog = nrans[e];
				//тут костыль, или это признак того, что обработка ошибки шла успешно
				if (nran_to_analog_id.ContainsKey(nrans[e]))
					elem_id_analog = nran_to_analog_id[nrans[e]];

				// The PRED value is passed where AddElem passes the parent id, and the other links
				// are copied as read.
				c_TreeStructObject TheObj = new c_TreeStructObject(elem_id_analog, preds[e], names[e]);
				TheObj.metka = metkas[e];
				TheObj.resh = reshes[e];
				TheObj.sled = sleds[e];
				TheObj.sppred = sppreds[e];
				TheObj.spsled = spsleds[e];
				TheObj.telo = telos[e];
				TheObj.type = types[e];

				spm_objects.Add(TheObj);
				ST_exemplar_elem_id_TO_par_values.Add(new List<int>());
				ST_exemplar_elem_id_TO_properties.Add(new List<int>());
				// e is recorded as the exemplar id; it equals the new index in spm_objects when
				// only the root preceded it.
				ST_analog_elem_id_TO_exemplar_ids[elem_id_analog].Add(e);
				ST_exemplar_elem_id_TO_ms_ids.Add(new List<int>());
			}
			// The raw NRAN list is kept so that the next GetListNRAN, which saveElemToSPB uses for
			// ispAN, returns the file's numbering.
			if (errorOnLoadingSpec)
			{
				NRAN_on_Error = nrans;
			}

			Message("--Сформировали элементы (" + spm_objects_common.Count + " аналогов, " + spm_objects.Count + " экземпляров)", 85);
			//0 элемент = 0
			metkas = new List<string>(); metkas.TrimExcess();
			// The local lists are replaced with empty ones so their data can be reclaimed by the
			// GC.Collect that follows.
			names = new List<string>(); names.TrimExcess();
			reshes = new List<int>(); reshes.TrimExcess();
			specs = new List<string>(); specs.TrimExcess();
			byST = new List<s_utils.ST>(); byST.TrimExcess();
			telos = new List<char>(); telos.TrimExcess();
			types = new List<char>(); types.TrimExcess();
			preds = new List<int>(); preds.TrimExcess();
			sleds = new List<int>(); sleds.TrimExcess();
			sppreds = new List<int>(); sppreds.TrimExcess();
			spsleds = new List<int>(); spsleds.TrimExcess();

			System.GC.Collect();

			Message("Конец метода чтения разделов с данными по элементам", 80);
		}

		/// <summary>
		/// Writes the analog and exemplar tables back into the base's sections. Analogs 1 to
		/// Count-1 produce ADAN, SPEC, kolAN, NOMSTM and KWEL. Exemplars 1 to Count-1 produce NRAN,
		/// METEL, the tree links, NAME with STNAM, TIP, TELO and RESH, followed by ELRESH, ispAN
		/// and POSLED. No placeholder at index 0 is written, so record k again corresponds to id k
		/// on the next load.
		/// </summary>
		public void saveElemToSPB(string filename)
		{
			Message("Начало метода записи разделов с данными по элементам", 81);
			vsegmCS.TSegmBase baza = null;
			vsegmCS.VBaz.baz_wklbz(ref baza, 4, filename);

			//вспомогательные элементы
			int ADANsize = s_utils.getRazdelItemSize("ADAN", baza);
			int SPECsize = s_utils.getRazdelItemSize("SPEC", baza);
			int KOLANsize = s_utils.getRazdelItemSize("kolAN", baza);
			int NOMSTMsize = s_utils.getRazdelItemSize("NOMSTM", baza);
			int KWELsize = s_utils.getRazdelItemSize("KWEL", baza);

			// The buffers leave out the placeholder analog and hold one fixed-size slot per real
			// analog. Each copy's return value is kept as the next write position, and that
			// position is the length passed to bbb_zapbzb.
			var ADAN_bytes = new byte[(spm_objects_common.Count - 1) * ADANsize];
			int ADAN_position = 0;

			var SPEC_bytes = new byte[(spm_objects_common.Count - 1) * SPECsize];
			int SPEC_position = 0;

			var KOLAN_bytes = new byte[(spm_objects_common.Count - 1) * KOLANsize];
			int KOLAN_position = 0;

			var NOMSTM_bytes = new byte[(spm_objects_common.Count - 1) * NOMSTMsize];
			int NOMSTM_position = 0;

			var KWEL_bytes = new byte[(spm_objects_common.Count - 1) * KWELsize];
			int KWEL_position = 0;

			for (int i = 1; i < spm_objects_common.Count; i++)
			{
				// Each analog is written through its first exemplar: ADAN is that exemplar's id,
				// and KWEL is the number of children of the i_Element built for it.
				int adan_id = spm_objects_common[ST_id_to_spec[i]].id_of_first_examplar;
				i_Element TheElem = GetElem(adan_id);
				// ADAN ======================================================================
				var ADAN_bytestemp = System.BitConverter.GetBytes(adan_id);
				ADAN_position = s_utils.copyByteArrayToByteArray(ADAN_bytestemp, ADAN_bytes, ADANsize, ADAN_position);
				// SPEC ======================================================================
				var SPEC_bytestemp = System.Text.Encoding.GetEncoding(1251).GetBytes(s_utils.fillStringWithSpaces(spm_objects_common[ST_id_to_spec[i]].spec, SPECsize));
				// SPEC is padded with spaces to the section width, encoded in code page 1251, and
				// copied at its full encoded length.
				SPEC_position = s_utils.copyByteArrayToByteArray(SPEC_bytestemp, SPEC_bytes, SPEC_bytestemp.Length, SPEC_position);
				// KOLAN =====================================================================
				var KOLAN_bytestemp = System.BitConverter.GetBytes(spm_objects_common[ST_id_to_spec[i]].kolAN);
				KOLAN_position = s_utils.copyByteArrayToByteArray(KOLAN_bytestemp, KOLAN_bytes, KOLANsize, KOLAN_position);
				// NOMSTM ====================================================================
				var NOMSTM_bytestemp = System.BitConverter.GetBytes(spm_objects_common[ST_id_to_spec[i]].nomstm);
				NOMSTM_position = s_utils.copyByteArrayToByteArray(NOMSTM_bytestemp, NOMSTM_bytes, NOMSTMsize, NOMSTM_position);
				// KWEL ======================================================================
				var KWEL_bytestemp = System.BitConverter.GetBytes(TheElem.AchildID.Count);
				KWEL_position = s_utils.copyByteArrayToByteArray(KWEL_bytestemp, KWEL_bytes, KWELsize, KWEL_position);

			}
			vsegmCS.VBaz.bbb_zapbzb(baza, "ADAN", 1, ADAN_position, ADAN_bytes);
			ADAN_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали ADAN (" + ADAN_position + " байт, " + ADAN_position / ADANsize + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(baza, "SPEC", 1, SPEC_position, SPEC_bytes);
			SPEC_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали SPEC (" + SPEC_position + " байт, " + SPEC_position / SPECsize + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(baza, "NOMSTM", 1, NOMSTM_position, NOMSTM_bytes);
			NOMSTM_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали NOMSTM (" + NOMSTM_position + " байт, " + NOMSTM_position / NOMSTMsize + " элементов)", 85);
			// kolAN is written inside its own try block, as in the load, so a failure is logged at
			// level 10 and the remaining sections are still written.
			try
			{
				vsegmCS.VBaz.bbb_zapbzb(baza, "kolAN", 1, KOLAN_position, KOLAN_bytes);
				KOLAN_bytes = new byte[0]; //костыль - освобождает память
				Message("-Записали kolAN (" + KOLAN_position + " байт, " + KOLAN_position / KOLANsize + " элементов)", 85);
			}
			catch (Exception) { Message("- !!! Ошибка записи kolAN !!!", 10); }

			vsegmCS.VBaz.bbb_zapbzb(baza, "KWEL", 1, KWEL_position, KWEL_bytes);
			KWEL_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали KWEL (" + KWEL_position + " байт, " + KWEL_position / KWELsize + " элементов)", 85);

			// ispAN ====================================================================================
			int ispANsize = s_utils.getRazdelItemSize("ispAN", baza);
			var ispAN_counts = new List<int>();
			ispAN_counts.AddRange(CountIspAN(GetListNRAN()));
			var ispAN_bytes = new byte[ispAN_counts.Count * ispANsize];
			int ispAN_position = 0;
			for (int i_ = 0; i_ < ispAN_counts.Count; i_++)
			{
				var temp = System.BitConverter.GetBytes(ispAN_counts[i_]);
				ispAN_position = s_utils.copyByteArrayToByteArray(temp, ispAN_bytes, ispANsize, ispAN_position);
			}
			ispAN_counts.Clear();	ispAN_counts.TrimExcess();
			vsegmCS.VBaz.bbb_zapbzb(baza, "ispAN", 1, ispAN_position, ispAN_bytes);	ispAN_bytes = new byte[0];	//костыль - освобождает память
			Message("-Записали ispAN (" + ispAN_position + " байт, " + ispAN_position / ispANsize + " элементов)", 85);

			System.GC.Collect();
			// остальные .bz

			//получим информацию о том, где находятся ссылки
			int NRAN_size = s_utils.getRazdelItemSize("NRAN", baza);
			int METEL_size = s_utils.getRazdelItemSize("METEL", baza);
			int SLED_size = s_utils.getRazdelItemSize("SLED", baza);
			int PRED_size = s_utils.getRazdelItemSize("PRED", baza);
			int SPSLED_size = s_utils.getRazdelItemSize("SPSLED", baza);
			int SPPRED_size = s_utils.getRazdelItemSize("SPPRED", baza);

			// The exemplar buffers have GetElemCount() slots including the root, but only Count-1
			// records are copied, and the final position limits what is saved.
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

			// The NAME buffer is sized by the total letter count of all names, which are gathered
			// through GetElem first.
			List<string> elem_names = new List<string>();
			for (int i = 1; i < GetElemCount(); i++)
			{ elem_names.Add(GetElem(i).name); }
			byte[] NAME_bytes_without_size = new byte[s_utils.countLettersInListOfString(elem_names)];
			int NAME_position_without_size = 0;
			elem_names.Clear();	elem_names.TrimExcess();
			int STNAM_size = s_utils.getRazdelItemSize("STNAM", baza);
			byte[] STNAM_bytes = new byte[GetElemCount() * STNAM_size];
			int STNAM_position = 0;

			int TIP_size = s_utils.getRazdelItemSize("TIP", baza);
			int TELO_size = s_utils.getRazdelItemSize("TELO", baza);
			int RESH_size = s_utils.getRazdelItemSize("RESH", baza);
			byte[] TIP_bytes = new byte[GetElemCount() * TIP_size];
			int TIP_position = 0;
			byte[] TELO_bytes = new byte[GetElemCount() * TELO_size];
			int TELO_position = 0;
			byte[] RESH_bytes = new byte[GetElemCount() * RESH_size];
			int RESH_position = 0;

			// STNAM start positions are 1-based and advance by each name's length: names AB and
			// CDE produce (2, 1) and (3, 3), and NAME holds ABCDE. Code page 1251 uses one byte
			// per character, so character counts equal byte counts.
			int STNAM_globalStringCounter = 1;
			for (int elem = 1; elem < this.GetElemCount(); elem++)
			{
				i_Element TheElem = GetElem(elem);
				// NRAN ======================================================================
				var NRAN_bytestemp = System.BitConverter.GetBytes(TheElem.id_analog);
				NRAN_position = s_utils.copyByteArrayToByteArray(NRAN_bytestemp, NRAN_bytes, NRAN_size, NRAN_position);
				// METEL =====================================================================
				var METEL_bytestemp = System.Text.Encoding.GetEncoding(1251).GetBytes(s_utils.fillStringWithSpaces(TheElem.metka, METEL_size));
				METEL_position = s_utils.copyByteArrayToByteArray(METEL_bytestemp, METEL_bytes, METEL_bytestemp.Length, METEL_position);
				// SLED ======================================================================
				var SLED_bytestemp = System.BitConverter.GetBytes(TheElem.sled);
				SLED_position = s_utils.copyByteArrayToByteArray(SLED_bytestemp, SLED_bytes, SLED_size, SLED_position);
				// PRED ======================================================================
				var PRED_bytestemp = System.BitConverter.GetBytes(TheElem.pred);
				PRED_position = s_utils.copyByteArrayToByteArray(PRED_bytestemp, PRED_bytes, PRED_size, PRED_position);
				// SPSLED ====================================================================
				var SPSLED_bytestemp = System.BitConverter.GetBytes(TheElem.spsled);
				SPSLED_position = s_utils.copyByteArrayToByteArray(SPSLED_bytestemp, SPSLED_bytes, SPSLED_size, SPSLED_position);
				// SPPRED ====================================================================
				var SPPRED_bytestemp = System.BitConverter.GetBytes(TheElem.sppred);
				SPPRED_position = s_utils.copyByteArrayToByteArray(SPPRED_bytestemp, SPPRED_bytes, SPPRED_size, SPPRED_position);
				// NAME ======================================================================
				var NAME_bytes_without_size_simple = System.Text.Encoding.GetEncoding(1251).GetBytes(TheElem.name);
				var NAME_bytes_without_size_length = System.BitConverter.GetBytes(TheElem.name.Length);
				var NAME_bytes_without_size_position = System.BitConverter.GetBytes(STNAM_globalStringCounter);
				STNAM_globalStringCounter = STNAM_globalStringCounter + TheElem.name.Length;

				NAME_position_without_size = s_utils.copyByteArrayToByteArray(NAME_bytes_without_size_simple, NAME_bytes_without_size, NAME_bytes_without_size_simple.Length, NAME_position_without_size);
				// The length and the start position are written as two 4-byte ints per record.
				STNAM_position = s_utils.copyByteArrayToByteArray(NAME_bytes_without_size_length, STNAM_bytes, 4, STNAM_position);
				STNAM_position = s_utils.copyByteArrayToByteArray(NAME_bytes_without_size_position, STNAM_bytes, 4, STNAM_position);
				// TIP =======================================================================
				var TIP_bytestemp = System.Text.Encoding.GetEncoding(1251).GetBytes(TheElem.type.ToString());
				// TIP and TELO are single characters encoded in 1251 and copied into slots of
				// their section's item size.
				TIP_position = s_utils.copyByteArrayToByteArray(TIP_bytestemp, TIP_bytes, TIP_size, TIP_position);
				// TELO ======================================================================
				var TELO_bytestemp = System.Text.Encoding.GetEncoding(1251).GetBytes(TheElem.telo.ToString());
				TELO_position = s_utils.copyByteArrayToByteArray(TELO_bytestemp, TELO_bytes, TELO_size, TELO_position);
				// RESH ======================================================================
				var RESH_bytestemp = System.BitConverter.GetBytes(TheElem.resh);
				RESH_position = s_utils.copyByteArrayToByteArray(RESH_bytestemp, RESH_bytes, RESH_size, RESH_position);
			}
			vsegmCS.VBaz.bbb_zapbzb(baza, "NRAN", 1, NRAN_position, NRAN_bytes);
			NRAN_bytes = new byte[0];
			Message("-Записали NRAN (" + NRAN_position + " байт, " + NRAN_position / NRAN_size + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(baza, "METEL", 1, METEL_position, METEL_bytes);
			METEL_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали METEL (" + METEL_position + " байт, " + METEL_position / METEL_size + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(baza, "SLED", 1, SLED_position, SLED_bytes);
			SLED_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали SLED (" + SLED_position + " байт, " + SLED_position / SLED_size + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(baza, "PRED", 1, PRED_position, PRED_bytes);
			PRED_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали PRED (" + PRED_position + " байт, " + PRED_position / PRED_size + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(baza, "SPSLED", 1, SPSLED_position, SPSLED_bytes);
			SPSLED_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали SPSLED (" + SPSLED_position + " байт, " + SPSLED_position / SPSLED_size + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(baza, "SPPRED", 1, SPPRED_position, SPPRED_bytes);
			SPPRED_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали SPPRED (" + SPPRED_position + " байт, " + SPPRED_position / SPPRED_size + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(baza, "NAME", 1, NAME_position_without_size, NAME_bytes_without_size);
			NAME_bytes_without_size = new byte[0]; //костыль - освобождает память
			Message("-Записали NAME (" + NAME_position_without_size + "" + " байт)", 85);
			vsegmCS.VBaz.bbb_zapbzb(baza, "STNAM", 1, STNAM_position, STNAM_bytes);
			STNAM_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали STNAM (" + STNAM_position + " байт, " + STNAM_position / STNAM_size + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(baza, "TIP", 1, TIP_position, TIP_bytes);
			TIP_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали TIP (" + TIP_position + " байт, " + TIP_position / TIP_size + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(baza, "TELO", 1, TELO_position, TELO_bytes);
			TELO_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали TELO (" + TELO_position + " байт, " + TELO_position / TELO_size + " элементов)", 85);
			vsegmCS.VBaz.bbb_zapbzb(baza, "RESH", 1, RESH_position, RESH_bytes);
			RESH_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали RESH (" + RESH_position + " байт, " + RESH_position / RESH_size + " элементов)", 85);

			// ELRESH lists only exemplars with a positive resh, writing that resh value. Its
			// length is therefore the number of such exemplars rather than the exemplar count.
			int ELRESH_size = s_utils.getRazdelItemSize("ELRESH", baza);
			byte[] ELRESH_bytes = new byte[GetElemCount() * ELRESH_size];
			int ELRESH_position = 0;
			for (int elem = 1; elem < this.GetElemCount(); elem++)
			{
				i_Element TheElem = GetElem(elem);
				if (TheElem.resh > 0)
				{
					var ELRESH_bytestemp = System.BitConverter.GetBytes(TheElem.resh);
					ELRESH_position = s_utils.copyByteArrayToByteArray(ELRESH_bytestemp, ELRESH_bytes, ELRESH_size, ELRESH_position);
				}
			}
			vsegmCS.VBaz.bbb_zapbzb(baza, "ELRESH", 1, ELRESH_position, ELRESH_bytes);
			ELRESH_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали ELRESH (" + ELRESH_position + " байт, " + ELRESH_position / ELRESH_size + " элементов)", 85);

			// POSLED is written from index 1 onward, skipping the placeholder that loadElemFromSPB
			// and the constructor put at index 0.
			int POSLED_size = s_utils.getRazdelItemSize("POSLED", baza);
			byte[] POSLED_bytes = new byte[internal_POSLED.Count * POSLED_size];
			int POSLED_position = 0;
			for (int i = 1; i < internal_POSLED.Count; i++)
			{
				var POSLED_bytestemp = System.BitConverter.GetBytes(internal_POSLED[i]);
				POSLED_position = s_utils.copyByteArrayToByteArray(POSLED_bytestemp, POSLED_bytes, POSLED_size, POSLED_position);
			}
			vsegmCS.VBaz.bbb_zapbzb(baza, "POSLED", 1, POSLED_position, POSLED_bytes);
			POSLED_bytes = new byte[0]; //костыль - освобождает память
			Message("-Записали POSLED (" + POSLED_position + " байт, " + POSLED_position / POSLED_size + " элементов)", 85);

			vsegmCS.VBaz.baz_wykbz(baza);  // закрываем выходную секцию
			System.GC.Collect();

			Message("Конец метода записи разделов с данными по элементам", 80);
		}


		/// <summary>
		/// Builds a tab-separated text dump of the analog, exemplar and ST tables for inspection.
		/// The spm_objects_common block looks up each row through ST_id_to_spec[i], so it relies on
		/// both holding the same number of entries.
		/// </summary>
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
		/// <summary>
		/// The int-returning request delegates give back an id or result for the i_Element that
		/// asked; this class substitutes -1 when no handler is attached.
		/// </summary>
		public delegate int eNeededAddingParDelegate(int elem_id, string p_name, string p_value, int p_type, string p_comment, int p_wwpar, bool p_control, bool sameDefault);
		public delegate int eNeededDeletingParDelegate(int elem_exemplar_id, int par_id, bool force_link);
		public delegate int eNeededDeletingForDelegate(int formula_id);
		public delegate int eNeededAddingForDelegate(int elem_id, string formula);
		public delegate void eNeededAddingKonturDelegate(int elem_id, string metka, string name, string group_name, bool value_kontur, bool value_savkon, bool value_svkntr);
		public delegate int eNeededAddingMSDelegate(int elem_id, int id_from, int id_to);
		/// <summary>
		/// Receives an exemplar's parameter value ids and returns the name-to-id dictionary handed
		/// to the i_Element.
		/// </summary>
		public delegate SParDictionary<string, int> eNeededParDictDelegate(List<int> par_ids);
		/// <summary>
		/// Called with the analog id, since formulas are stored per analog.
		/// </summary>
		public delegate List<i_Formula> eNeededFormulsListDelegate(int elem_id);
		/// <summary>
		/// Called with the analog's nomstm rather than an exemplar id.
		/// </summary>
		public delegate List<int> eNeededTsepListDelegate(int nomstm_id);
		/// <summary>
		/// The deletion delegates receive one id at a time from _DelElemSingle, before this class
		/// renumbers its own lists.
		/// </summary>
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
