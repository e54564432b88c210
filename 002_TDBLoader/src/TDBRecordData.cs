/*
 * Holds one record's values by column. Each value goes into a list for its kind (numbers, floats
 * or strings). For every column, m_listIndexDatas keeps the value's position in that list and
 * m_listDataTypes keeps its type, both in the order Add was called. For example, adding 7u, a text
 * value and 9u gives positions [0, 0, 1] and types [number, text, number], so column 2 reads
 * m_listNumberDatas[1], which is 9.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Type codes are read as UInt32 from the file and cast here; TDB_UNKNOWN is 0 and is also what
/// GetDataTypeByIndex returns for a column past the end.
/// </summary>
public enum TDB_TYPE {
	TDB_UNKNOWN, // 알수 없는 타입

	TDB_TEXT_SHORT, // 짧은 문자열
	TDB_TEXT_MEDIUM, // 중간 문자열
	TDB_TEXT_LARGE, // 긴 문자열

	TDB_NUMBER, // 정수형
	TDB_FLOAT, // 실수형(float)
	TDB_END
}

namespace TDBLoader {
	public class TDBRecordData {

		private UInt32 m_dwUnique;

		private UInt32 m_dwTDBType;
		
		private UInt32 m_dwFileIndex;

		private List<TDB_TYPE> m_listDataTypes = new List<TDB_TYPE>();

		private List<UInt32> m_listIndexDatas = new List<UInt32>();

		private List<UInt32> m_listNumberDatas = new List<UInt32>();

		private List<float> m_listSingleDatas = new List<float>();

		private List<StringClass> m_listStringDatas = new List<StringClass>();

		public TDBRecordData(UInt32 dwUnique , UInt32 dwTDBType , UInt32 dwFileIndex)
		{
			m_dwUnique = dwUnique;

			m_dwTDBType = dwTDBType;

			m_dwFileIndex = dwFileIndex;
		}

		~TDBRecordData()
		{
			ClearData();
		}

		public void ClearData()
		{
			m_listDataTypes.Clear();

			m_listIndexDatas.Clear();

			m_listNumberDatas.Clear();

			m_listSingleDatas.Clear();

			m_listStringDatas.Clear();
		}

		/// <summary>
		/// The position is taken before the value is appended, so it points at the new element;
		/// eType is recorded as given and not checked against the value's kind.
		/// </summary>
		public void Add(UInt32 value, TDB_TYPE eType)
		{
			AddIndexData((uint)m_listNumberDatas.Count, eType);

			m_listNumberDatas.Add(value);
		}

		public void Add(float value, TDB_TYPE eType)
		{
			AddIndexData((uint)m_listSingleDatas.Count, eType);

			m_listSingleDatas.Add(value);
		}

		public void Add(StringClass value, TDB_TYPE eType)
		{
			AddIndexData((uint)m_listStringDatas.Count, eType);

			m_listStringDatas.Add(value);
		}

		/// <summary>
		/// Checks run in order: column range, then the number list's range, then the type. So in a
		/// record with one text column, asking for column 0 finds position 0 with no numbers stored
		/// and reports FIELD_INDEX_OVER rather than TDB_DATA_TYPE_ERROR.
		/// </summary>
		public byte GetValue(ref UInt32 value,UInt32 dwColumnIndex)
		{
			byte result = CheckOverIndex(dwColumnIndex);

			if(result != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return result;
			}

			UInt32 dwIndex = m_listIndexDatas[(Int32)dwColumnIndex];

			if (m_listNumberDatas.Count <= dwIndex)
			{
				return (byte)TDB_SYSTEM_FALG.FIELD_INDEX_OVER;
			}

			if (GetDataTypeByIndex(dwColumnIndex) != TDB_TYPE.TDB_NUMBER)
			{
				return (byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR;
			}

			value = m_listNumberDatas[(Int32)dwIndex];

			return result;
		}

		public byte GetValue(ref float value, UInt32 dwColumnIndex)
		{
			byte result = CheckOverIndex(dwColumnIndex);

			if (result != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return result;
			}

			UInt32 dwIndex = m_listIndexDatas[(Int32)dwColumnIndex];

			if (m_listSingleDatas.Count <= dwIndex)
			{
				return (byte)TDB_SYSTEM_FALG.FIELD_INDEX_OVER;
			}

			if (GetDataTypeByIndex(dwColumnIndex) != TDB_TYPE.TDB_FLOAT)
			{
				return (byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR;
			}

			value = m_listSingleDatas[(Int32)dwIndex];

			
			return result;
		}

		/// <summary>
		/// Unlike the number and float overloads, this one does not look at the column's type;
		/// TdbTable checks it before calling.
		/// </summary>
		public byte GetValue(ref StringClass value, UInt32 dwColumnIndex)
		{
			byte result = CheckOverIndex(dwColumnIndex);

			if (result != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return result;
			}

			UInt32 dwIndex = m_listIndexDatas[(Int32)dwColumnIndex];

			if (m_listStringDatas.Count <= dwIndex)
			{
				return (byte)TDB_SYSTEM_FALG.FIELD_INDEX_OVER;
			}

			value = m_listStringDatas[(Int32)dwIndex];

			return result;
		}

		public TDB_TYPE GetDataTypeByIndex(UInt32 dwColumnIndex)
		{
			if(CheckOverDataType(dwColumnIndex) == true)
			{
				return TDB_TYPE.TDB_UNKNOWN;
			}

			return m_listDataTypes[(Int32)dwColumnIndex];
		}

		public UInt32 GetCoulmCount() { return (UInt32)m_listIndexDatas.Count; }

		public void AddIndexData(UInt32 dwIndex, TDB_TYPE eType)
		{
			m_listIndexDatas.Add(dwIndex);

			m_listDataTypes.Add(eType);
		}

		public byte CheckOverIndex(UInt32 dwColumnIndex)
		{
			if(m_listIndexDatas.Count <= dwColumnIndex)
			{
				return (byte)TDB_SYSTEM_FALG.FIELD_INDEX_OVER;
			}

			return (byte)TDB_SYSTEM_FALG.NO_PROBLEM;
		}

		public bool CheckOverDataType(UInt32 dwColumnIndex)
		{
			if(m_listDataTypes.Count <= dwColumnIndex)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns NO_PROBLEM only for an in-range text column whose position fits the string list;
		/// a position past that list gives DATA_INDEX_OVER.
		/// </summary>
		public byte CheckStrDataType(UInt32 dwColumnIndex)
		{
			byte result = CheckOverIndex(dwColumnIndex);

			if (result != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return result;
			}

			TDB_TYPE eType = GetDataTypeByIndex(dwColumnIndex);

			if (eType == TDB_TYPE.TDB_TEXT_SHORT ||
				eType == TDB_TYPE.TDB_TEXT_MEDIUM ||
				eType == TDB_TYPE.TDB_TEXT_LARGE)
			{
				UInt32 dwIndex = m_listIndexDatas[(Int32)dwColumnIndex];

				if (m_listStringDatas.Count <= dwIndex)
				{
					return (byte)TDB_SYSTEM_FALG.DATA_INDEX_OVER;
				}

				return result;
			}

			return (byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR;
		}

		/// <summary>
		/// Any failing check yields null, with no code to tell which check failed.
		/// </summary>
		public StringClass GetStrValue(UInt32 dwColumnIndex)
		{
			if(CheckStrDataType(dwColumnIndex) != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return null;
			}

			uint dwIndex = m_listIndexDatas[(Int32)dwColumnIndex];

			return m_listStringDatas[(Int32)dwIndex];
		}
	}
}
