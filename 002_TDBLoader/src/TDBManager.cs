/*
 * Ties file registration, loading and storage together. File names are registered per type with a
 * table index and loaded through one TDBFileLoadManager. Each finished TdbTable is handed to the
 * TDBTableManager under its type and index, and reads go through GetTDBTableManager. The loader's
 * header counters are shared by every load and hold only the last file's values.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TDBLoader {
	public class TDBManager {
		TDBFileLoadManager m_pkTdbFileLoadMgr;

		TDBTableManager    m_pkTdbTableMgr;

		/// <summary>
		/// Maps a type to its registered files in registration order; the same name or index may
		/// appear more than once.
		/// </summary>
		private Dictionary<UInt32 , List<TdbFileTypeInfo> > m_mapTdbFileName;

		public TDBManager()
		{
			m_pkTdbFileLoadMgr = new TDBFileLoadManager();

			m_pkTdbTableMgr = new TDBTableManager();

			m_mapTdbFileName = new Dictionary<uint, List<TdbFileTypeInfo> >();
		}

		public TDBTableManager GetTDBTableManager() { return m_pkTdbTableMgr; }

		public void AddFileNameByType(UInt32 dwType, ref string acFileName, UInt32 dwTableIndex)
		{
			List<TdbFileTypeInfo> listFileName;

			if (m_mapTdbFileName.TryGetValue(dwType, out listFileName) == true)
			{
				TdbFileTypeInfo addInfo;

				addInfo.dwTableIndex = dwTableIndex;

				addInfo.strFileName = acFileName;

				listFileName.Add(addInfo);
			}
			else
			{
				List<TdbFileTypeInfo> listFileTypeInfo = new List<TdbFileTypeInfo>();

				TdbFileTypeInfo addInfo;

				addInfo.dwTableIndex = dwTableIndex;

				addInfo.strFileName = acFileName;

				listFileTypeInfo.Add(addInfo);

				m_mapTdbFileName.Add(dwType, listFileTypeInfo);
			}
		}

		/// <summary>
		/// Returns the stored list itself, so changes to it alter the registrations; an unknown
		/// type yields null.
		/// </summary>
		public List<TdbFileTypeInfo> GetFileNameByType(UInt32 dwType)
		{
			if (m_mapTdbFileName.ContainsKey(dwType) == true)
			{
				return m_mapTdbFileName[dwType];
			}

			return null;
		}

		/// <summary>
		/// Loads a type's tables by consecutive index, starting at the index of the first
		/// registered entry. Every file with the current index is merged into one fresh table,
		/// which is stored before moving on, and the first index with no file ends the loop. For
		/// example, entries with indices 2, 1, 1, 4 load table 2 only: index 3 has no file, and
		/// index 1 is below the start. An empty list stores nothing and returns NO_PROBLEM.
		/// </summary>
		public byte LoadTdbFile(UInt32 dwType)
		{
			List<TdbFileTypeInfo> listTdbFileInfo;

			if (m_mapTdbFileName.TryGetValue(dwType, out listTdbFileInfo) == false)
			{
				return (byte)TDB_SYSTEM_FALG.CANNOT_FIND_TDB_FILE_NAME_BY_TYPE;
			}

			Int32 iSize = listTdbFileInfo.Count;

			UInt32 dwTableIndex = 1;

			if(iSize != 0)
			{
				dwTableIndex = listTdbFileInfo[0].dwTableIndex;
			}

			byte result = (byte)TDB_SYSTEM_FALG.NO_PROBLEM;

			while (true)
			{
				bool bFind = false;

				TdbTable pkTable = new TdbTable();

				for (Int32 i = 0; i < iSize; ++i)
				{
					if (listTdbFileInfo[i].dwTableIndex == dwTableIndex)
					{
						string acFileName = listTdbFileInfo[i].strFileName;

						// A failing file returns its code at once, so neither this table nor any
						// later one is stored.
						result = m_pkTdbFileLoadMgr.LoadTdbFile(pkTable, ref acFileName, dwType, dwTableIndex);

						if (result != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
						{
							return result;
						}

						bFind = true;
					}
				}

				if (bFind == false)
				{
					break;
				}

				// Storing an index the type already has makes the inner Dictionary.Add throw
				// ArgumentException, for example when this runs twice for the same type.
				result = m_pkTdbTableMgr.SetTableData(pkTable, dwType, dwTableIndex++);
			}


			return result;
		}

		/// <summary>
		/// Loads one named file into its own table and stores it under the given type and index
		/// without consulting the registrations.
		/// </summary>
		public byte LoadTdbFile(UInt32 dwType, ref string LoadFileName, UInt32 dwTableIndex)
		{
			TdbTable pkTdbTable = new TdbTable();

			byte byResult = m_pkTdbFileLoadMgr.LoadTdbFile(pkTdbTable, ref LoadFileName, dwType, dwTableIndex);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			return m_pkTdbTableMgr.SetTableData(pkTdbTable, dwType, dwTableIndex);
		}

		public byte LoadTdbFile(UInt32 dwType, Stream inputStream, UInt32 dwTableIndex)
		{
			TdbTable pkTdbTable = new TdbTable();

			byte byResult = m_pkTdbFileLoadMgr.LoadTdbFile(pkTdbTable, inputStream, dwType, dwTableIndex);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			return m_pkTdbTableMgr.SetTableData(pkTdbTable, dwType, dwTableIndex);
		}

		/// <summary>
		/// True only for the three text types, whose value TdbTable writes into StringValue.
		/// </summary>
		public static bool CheckStringType(ref RECORD_DATA data)
		{
			switch (data.DataType)
			{
				case TDB_TYPE.TDB_TEXT_SHORT:
				case TDB_TYPE.TDB_TEXT_MEDIUM:
				case TDB_TYPE.TDB_TEXT_LARGE:
					return true;
				default:
					return false;

			}
		}

		/// <summary>
		/// Codes with no message, such as NO_PROBLEM, UNDEFINED_FLAG_VALUE or the unassigned 4,
		/// come back as their decimal number; for example 0 gives "0".
		/// </summary>
		public static string GetAssertString(byte eResult)
		{
			switch ((TDB_SYSTEM_FALG)eResult)
			{
				case TDB_SYSTEM_FALG.CANNOT_FIND_TDB_TYPE:
					return "TDB 타입을 찾을 수 없음";
				case TDB_SYSTEM_FALG.TDB_FILE_NAME_NULL:
					return "TDB 파일 이름이 NULL 임";
				case TDB_SYSTEM_FALG.CANNOT_FIND_TDB_FILE_NAME_BY_TYPE:
					return "TDB 타입에 맞는 파일 이름을 찾을수 없음";
				case TDB_SYSTEM_FALG.TDB_TABLE_NULL:
					return "TDB TABLE 정보 설정을 할 수 없음";
				case TDB_SYSTEM_FALG.CANNOT_FIND_TDB_TABLE_INDEX:
					return "TDB 파일 인덱스를 찾을 수 없음";
				case TDB_SYSTEM_FALG.DUPLICATION_UNIQUE:
					return "TDB 파일 레코드 유니크가 중복됨";
				case TDB_SYSTEM_FALG.RECORD_INDEX_OVER:
					return "TDB 파일 레코드 배열 인덱스 오버";
				case TDB_SYSTEM_FALG.CANNOT_FIND_RECORD_UID:
					return "UID 를 찾을 수 없음";
				case TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR:
					return "TDB 필드 데이터 타입이 잘못 됨";
				case TDB_SYSTEM_FALG.FIELD_INDEX_OVER:
					return "TDB 필드 배열 인덱스 오버";
				case TDB_SYSTEM_FALG.DATA_INDEX_OVER:
					return "TDB 필드 데이터 저장 배열 인덱스 오버";
				case TDB_SYSTEM_FALG.FILE_LOAD_FAIL:
					return "TDB 파일 로드 실패";
				case TDB_SYSTEM_FALG.TDBMANAGER_NULL:
					return "라이브러리 TdbManager NULL";
				case TDB_SYSTEM_FALG.FILE_SAVE_FAIL:
					return "TDB 파일 저장 실패";
				case TDB_SYSTEM_FALG.FILE_SAVE_FAIL_RECORD_ZERO:
					return "MDB에 레코드가 존재 하지 않아 저장 실패";
				case TDB_SYSTEM_FALG.UNDEFINED_FLAG_VALUE:
				default:
					break;
			}
			return eResult.ToString();
		}
	}
}
