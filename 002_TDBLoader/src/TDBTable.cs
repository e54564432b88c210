/*
 * Holds one loaded table: column names, the record uniques in load order, and each record's
 * TDBRecordData keyed by its unique. A record can be reached by index, which is a position in load
 * order turned into a unique through m_listRecordUnique, or directly by unique. The ByIndex
 * getters check the index, fetch the unique and call their ByUnique twin. That twin finds the
 * record and checks the column's type before reading. Getters report a TDB_SYSTEM_FALG code as a
 * byte. Several files loaded into the same table append to all three collections.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Values follow C# enum numbering, so NO_PROBLEM is 0 and the next three are 1 to 3; callers
/// compare them after a cast to byte.
/// </summary>
public enum TDB_SYSTEM_FALG
{
	NO_PROBLEM,									//  1. 별 문제 없음
	CANNOT_FIND_TDB_TYPE,						//  2. TDB 타입을 찾을 수 없음 
	TDB_FILE_NAME_NULL,							//  3. TDB 파일 이름이 NULL 임
	CANNOT_FIND_TDB_FILE_NAME_BY_TYPE,			//  4. TDB 타입에 맞는 파일 이름을 찾을수 없음
	/// <summary>
	/// The explicit 5 leaves value 4 unassigned, so the members after this run from 6 to 17.
	/// </summary>
	TDB_TABLE_NULL = 5,							//  5. TDB TABLE 정보 설정을 할 수 없음 
	CANNOT_FIND_TDB_TABLE_INDEX,				//  6. TDB 파일 인덱스를 찾을 수 없음 
	DUPLICATION_UNIQUE,							//  7. TDB 파일 레코드 유니크가 중복됨 
	RECORD_INDEX_OVER,							//	8. TDB 파일 레코드 배열 인덱스 오버
	CANNOT_FIND_RECORD_UID,						//  9. UID 를 찾을 수 없음 
	TDB_DATA_TYPE_ERROR, 						// 10. TDB 필드 데이터 타입이 잘못 됨 
	FIELD_INDEX_OVER,							// 11. TDB 필드 배열 인덱스 오버 
	DATA_INDEX_OVER,							// 12. TDB 필드 데이터 저장 배열 인덱스 오버 
	FILE_LOAD_FAIL,								// 13. TDB 파일 로드 실패  
	TDBMANAGER_NULL,							// 14. 라이브러리 TdbManager NULL
	FILE_SAVE_FAIL,								// 15. TDB 파일 저장 실패
	FILE_SAVE_FAIL_RECORD_ZERO,					// 16. MDB에 레코드가 존재 하지 않아 저장 실패
	UNDEFINED_FLAG_VALUE						// 17. 정의되지 않은 오류값
}

namespace TDBLoader {
	public class TdbTable {

		/// <summary>
		/// Set by SetRecordCount from file headers, not by counting the records stored in
		/// m_mapTdbRecord.
		/// </summary>
		private UInt32 m_dwRecordCount;

		/// <summary>
		/// Uniques in load order; a position here is the record index used by the ByIndex getters.
		/// Entries are appended as read, before their record bodies are parsed.
		/// </summary>
		private List<UInt32> m_listRecordUnique = new List<UInt32>();

		/// <summary>
		/// One entry per distinct unique; a repeated unique is refused and the first record stays.
		/// </summary>
		private Dictionary<UInt32, TDBRecordData> m_mapTdbRecord = new Dictionary<uint, TDBRecordData>();

		private List<StringClass> m_listColumName = new List<StringClass>();

		public TdbTable()
		{

		}

		~TdbTable()
		{
			ClearRecordData();
		}

		/// <summary>
		/// Counts stored names, which reach the largest column count among the files loaded into
		/// this table; a single record's count comes from GetColumnCountByIndex.
		/// </summary>
		public UInt32 GetColumnCount() { return (UInt32)m_listColumName.Count; }

		public UInt32 GetRecordCount() { return m_dwRecordCount; }

		/// <summary>
		/// Adds to the uniques already held, so it must be called before this file's uniques are
		/// appended.
		/// </summary>
		public void SetRecordCount(UInt32 dwCount)
		{
			m_dwRecordCount = (UInt32)m_listRecordUnique.Count + dwCount;
		}

		public void SetRecordUniqueByIndex(UInt32 dwRecordUnique)
		{
			m_listRecordUnique.Add(dwRecordUnique);
		}

		/// <summary>
		/// Appends a column's name; a column that already has one, from an earlier file of the
		/// same table, keeps it.
		/// </summary>
		public void SetColumNameByIndex(UInt32 dwColumnIndex, string strColumName)
		{
			// Only the count is compared, so a new name always goes to the end: with no names yet,
			// index 3 would be stored at position 0. The loader calls 0, 1, 2 in turn, so
			// positions match.
			if (dwColumnIndex < m_listColumName.Count)
			{
				return;
			}

			StringClass kColumName = new StringClass();

			kColumName.m_string = strColumName;

			m_listColumName.Add(kColumName);
		}

		/// <summary>
		/// Refuses a unique that is already present, leaving the first record in place.
		/// </summary>
		public byte SetRecordData(TDBRecordData pkRecordData , UInt32 dwUnique)
		{
			if(m_mapTdbRecord.ContainsKey(dwUnique) == true)
			{
				return (byte)TDB_SYSTEM_FALG.DUPLICATION_UNIQUE;
			}

			m_mapTdbRecord.Add(dwUnique, pkRecordData);

			return (byte)TDB_SYSTEM_FALG.NO_PROBLEM;
		}

		/// <summary>
		/// Reports one record's column count from its own index list, which may differ from
		/// GetColumnCount.
		/// </summary>
		public byte GetColumnCountByIndex(ref UInt32 dwCount, UInt32 dwRecordIndex)
		{
			byte byResult = CheckSizeOverRecordUnique(dwRecordIndex);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			UInt32 dwRecordUnique = m_listRecordUnique[(Int32)dwRecordIndex];

			return GetColumnCountByUnique(ref dwCount, dwRecordUnique);
		}

		/// <summary>
		/// dwCount is left unchanged when the unique is not found.
		/// </summary>
		public byte GetColumnCountByUnique(ref UInt32 dwCount, UInt32 dwRecordUnique)
		{
			byte byResult = (byte)TDB_SYSTEM_FALG.NO_PROBLEM;

			TDBRecordData pkRecordData = GetRecordDatabyUnique(dwRecordUnique, ref byResult);

			if (byResult == (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				dwCount = pkRecordData.GetCoulmCount();
			}

			return byResult;
		}

		public byte GetRecordUniqueByIndex(ref UInt32 dwUnique , UInt32 dwRecordIndex)
		{
			byte byResult = CheckSizeOverRecordUnique(dwRecordIndex);

			if (byResult == (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				dwUnique = m_listRecordUnique[(Int32)dwRecordIndex];
			}

			return byResult;
		}

		/// <summary>
		/// An index out of range gives RECORD_INDEX_OVER before any unique lookup; the four ByIndex
		/// overloads differ only in which ByUnique overload they reach.
		/// </summary>
		public byte GetColumnValueByIndex(ref RECORD_DATA outRecordData, UInt32 dwRecordIndex, UInt32 dwColumnIndex)
		{
			byte byResult = CheckSizeOverRecordUnique(dwRecordIndex);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}
			UInt32 dwRecordUnique = m_listRecordUnique[(Int32)dwRecordIndex];

			return GetColumnValueByUnique(ref outRecordData, dwRecordUnique, dwColumnIndex);
		}

		public byte GetColumnValueByIndex(ref UInt32 outValue, UInt32 dwRecordIndex, UInt32 dwColumnIndex)
		{
			byte byResult = CheckSizeOverRecordUnique(dwRecordIndex);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			UInt32 dwRecordUnique = m_listRecordUnique[(Int32)dwRecordIndex];

			return GetColumnValueByUnique(ref outValue, dwRecordUnique, dwColumnIndex);
		}

		public byte GetColumnValueByIndex(ref float outValue, UInt32 dwRecordIndex, UInt32 dwColumnIndex)
		{
			byte byResult = CheckSizeOverRecordUnique(dwRecordIndex);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			UInt32 dwRecordUnique = m_listRecordUnique[(Int32)dwRecordIndex];

			return GetColumnValueByUnique(ref outValue, dwRecordUnique, dwColumnIndex);
		}

		public byte GetColumnValueByIndex(ref StringClass outValue, UInt32 dwRecordIndex, UInt32 dwColumnIndex)
		{
			byte byResult = CheckSizeOverRecordUnique(dwRecordIndex);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			UInt32 dwRecordUnique = m_listRecordUnique[(Int32)dwRecordIndex];

			return GetColumnValueByUnique(ref outValue, dwRecordUnique, dwColumnIndex);
		}

		/// <summary>
		/// DataType is written before the switch, so even a failing call changes it; a column past
		/// the end sets TDB_UNKNOWN and returns TDB_DATA_TYPE_ERROR. Only the value field matching
		/// the type is written; the others keep what the caller put there.
		/// </summary>
		public byte GetColumnValueByUnique(ref RECORD_DATA outRecordData, UInt32 dwRecordUnique, UInt32 dwColumnIndex)
		{
			byte byResult = (byte)TDB_SYSTEM_FALG.NO_PROBLEM;

			TDBRecordData pkTdbRecord = GetRecordDatabyUnique(dwRecordUnique, ref byResult);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			outRecordData.DataType = pkTdbRecord.GetDataTypeByIndex(dwColumnIndex);

			switch (outRecordData.DataType)
			{
				case TDB_TYPE.TDB_TEXT_SHORT:
				case TDB_TYPE.TDB_TEXT_MEDIUM:
				case TDB_TYPE.TDB_TEXT_LARGE:
					return pkTdbRecord.GetValue(ref outRecordData.StringValue, dwColumnIndex);
				case TDB_TYPE.TDB_NUMBER:
					return pkTdbRecord.GetValue(ref outRecordData.IntegerValue, dwColumnIndex);
				case TDB_TYPE.TDB_FLOAT:
					return pkTdbRecord.GetValue(ref outRecordData.SingleValue, dwColumnIndex);
				default:
					return (byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR;
			}

		}

		/// <summary>
		/// An out-of-range column reads as TDB_UNKNOWN here, so it returns TDB_DATA_TYPE_ERROR, not
		/// FIELD_INDEX_OVER.
		/// </summary>
		public byte GetColumnValueByUnique(ref UInt32 outValue, UInt32 dwRecordUnique, UInt32 dwColumnIndex)
		{
			byte byResult = (byte)TDB_SYSTEM_FALG.NO_PROBLEM;

			TDBRecordData pkTdbRecord = GetRecordDatabyUnique(dwRecordUnique, ref byResult);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			TDB_TYPE eType = pkTdbRecord.GetDataTypeByIndex(dwColumnIndex);

			if (eType != TDB_TYPE.TDB_NUMBER)
			{
				return (byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR;
			}

			return pkTdbRecord.GetValue(ref outValue, dwColumnIndex);
		}

		public byte GetColumnValueByUnique(ref float outValue, UInt32 dwRecordUnique, UInt32 dwColumnIndex)
		{
			byte byResult = (byte)TDB_SYSTEM_FALG.NO_PROBLEM;

			TDBRecordData pkTdbRecord = GetRecordDatabyUnique(dwRecordUnique, ref byResult);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			TDB_TYPE eType = pkTdbRecord.GetDataTypeByIndex(dwColumnIndex);

			if (eType != TDB_TYPE.TDB_FLOAT)
			{
				return (byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR;
			}

			return pkTdbRecord.GetValue(ref outValue, dwColumnIndex);
		}

		/// <summary>
		/// Copies the name into the caller's object, so outValue must already refer to a
		/// StringClass; a null one throws NullReferenceException.
		/// </summary>
		public byte GetColumnNameByIndex(ref StringClass outValue, UInt32 dwColumnIndex)
		{
			if (dwColumnIndex >= m_listColumName.Count)
			{
				return (byte)TDB_SYSTEM_FALG.FIELD_INDEX_OVER;
			}

			outValue.m_string = m_listColumName[(Int32)dwColumnIndex].m_string;
			return (byte)TDB_SYSTEM_FALG.NO_PROBLEM;
		}

		/// <summary>
		/// Text columns of any of the three widths are accepted; the type is checked here because
		/// TDBRecordData's string GetValue does not check it.
		/// </summary>
		public byte GetColumnValueByUnique(ref StringClass outValue, UInt32 dwRecordUnique, UInt32 dwColumnIndex)
		{
			byte byResult = (byte)TDB_SYSTEM_FALG.NO_PROBLEM;

			TDBRecordData pkTdbRecord = GetRecordDatabyUnique(dwRecordUnique, ref byResult);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			TDB_TYPE eType = pkTdbRecord.GetDataTypeByIndex(dwColumnIndex);

			switch (eType)
			{
				case TDB_TYPE.TDB_TEXT_SHORT:
				case TDB_TYPE.TDB_TEXT_MEDIUM:
				case TDB_TYPE.TDB_TEXT_LARGE:
					return pkTdbRecord.GetValue(ref outValue, dwColumnIndex);
				default:
					return (byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR;
			}
		}

		/// <summary>
		/// Returns the stored record object itself together with a code; null means failure, and
		/// byResult says why.
		/// </summary>
		public TDBRecordData GetRecordDataByIndex(ref byte byResult, UInt32 dwRecordIndex)
		{
			byResult = CheckSizeOverRecordUnique(dwRecordIndex);

			if(byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return null;
			}

			UInt32 dwRecordUnique = m_listRecordUnique[(Int32)dwRecordIndex];

			return GetRecordDataByUID(ref byResult, dwRecordUnique);
		}

		public TDBRecordData GetRecordDataByUID(ref byte byResult , UInt32 dwUID)
		{
			byResult = (byte)TDB_SYSTEM_FALG.NO_PROBLEM;

			TDBRecordData pkRecordData =  GetRecordDatabyUnique(dwUID, ref byResult);

			if(byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return null;
			}

			return pkRecordData;
		}

		private void ClearRecordData()
		{
			m_mapTdbRecord.Clear();
		}

		private byte CheckSizeOverRecordUnique(UInt32 dwIndex)
		{
			if(m_listRecordUnique.Count <= dwIndex)
			{
				return (byte)TDB_SYSTEM_FALG.RECORD_INDEX_OVER;
			}

			return (byte)TDB_SYSTEM_FALG.NO_PROBLEM;
		}

		/// <summary>
		/// TryGetValue leaves pkRecordData null on a miss, so a missing unique returns null with
		/// CANNOT_FIND_RECORD_UID.
		/// </summary>
		private TDBRecordData GetRecordDatabyUnique(UInt32 dwUnique, ref byte byResult)
		{
			TDBRecordData pkRecordData = null;

			if (m_mapTdbRecord.TryGetValue(dwUnique, out pkRecordData) == false)
			{
				byResult = (byte)TDB_SYSTEM_FALG.CANNOT_FIND_RECORD_UID;

				return pkRecordData;
			}

			byResult = (byte)TDB_SYSTEM_FALG.NO_PROBLEM;

			return pkRecordData;
		}
	}
}
