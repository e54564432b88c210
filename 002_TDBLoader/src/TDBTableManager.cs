/*
 * Stores loaded tables in a two-level map, first by type and then by table index, and answers
 * queries against them. Each public getter resolves the table through GetTdbTable and returns that
 * method's code if the lookup fails. Otherwise it forwards to the TdbTable method of the same
 * name. Tables arrive through SetTableData, which TDBManager calls after each successful load.
 */
using System;
using System.Collections.Generic;

namespace TDBLoader {
	public class TDBTableManager {
		/// <summary>
		/// The outer key is the type and the inner key the table index; an inner map is created
		/// with the first table stored for its type.
		/// </summary>
		private Dictionary<UInt32 , Dictionary<UInt32 , TdbTable>> m_mapTdbTable = new Dictionary<uint, Dictionary<uint, TdbTable>>();

		public TDBTableManager()
		{

		}

		~TDBTableManager()
		{
			ClearAllTdbTable();
		}

		/// <summary>
		/// A null table gives TDB_TABLE_NULL. A type and index pair already present makes
		/// Dictionary.Add throw ArgumentException instead of returning a code.
		/// </summary>
		public byte SetTableData(TdbTable pkTable, UInt32 dwType, UInt32 dwTableIndex)
		{
			if (pkTable == null)
			{
				return (byte)TDB_SYSTEM_FALG.TDB_TABLE_NULL;
			}

			Dictionary<UInt32, TdbTable> mapTdbTable = null;

			if (m_mapTdbTable.TryGetValue(dwType, out mapTdbTable) == true)
			{
				mapTdbTable.Add(dwTableIndex, pkTable);

				return (byte)TDB_SYSTEM_FALG.NO_PROBLEM;
			}

			mapTdbTable = new Dictionary<uint, TdbTable>();

			mapTdbTable.Add(dwTableIndex, pkTable);

			m_mapTdbTable.Add(dwType, mapTdbTable);

			return (byte)TDB_SYSTEM_FALG.NO_PROBLEM;
		}

		public byte GetColumnNameByIndex(UInt32 dwType, UInt32 dwTableIndex, UInt32 dwColumnIndex, ref StringClass acColumnName)
		{
			// Starts at 0, which is NO_PROBLEM; GetTdbTable overwrites it on every path.
			byte byResult = 0;

			TdbTable pkTdbTable = GetTdbTable(dwType, dwTableIndex, ref byResult);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			return pkTdbTable.GetColumnNameByIndex(ref acColumnName, dwColumnIndex);
		}

		/// <summary>
		/// The record index is a position in the table's load order; the Unique overloads below
		/// take the record's unique key instead.
		/// </summary>
		public byte GetColumnValueByIndex(ref RECORD_DATA outRecordData, UInt32 dwType, UInt32 dwTableIndex, UInt32 dwRecordIndex, UInt32 dwColumnIndex)
		{
			byte byResult = (byte)TDB_SYSTEM_FALG.NO_PROBLEM;

			TdbTable pkTdbTable = GetTdbTable(dwType, dwTableIndex, ref byResult);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			return pkTdbTable.GetColumnValueByIndex(ref outRecordData, dwRecordIndex, dwColumnIndex);
		}

		public byte GetColumnValueByIndex(ref UInt32 outValue, UInt32 dwType, UInt32 dwTableIndex, UInt32 dwRecordIndex, UInt32 dwColumnIndex)
		{
			byte byResult = (byte)TDB_SYSTEM_FALG.NO_PROBLEM;

			TdbTable pkTdbTable = GetTdbTable(dwType, dwTableIndex, ref byResult);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			return pkTdbTable.GetColumnValueByIndex(ref outValue, dwRecordIndex, dwColumnIndex);
		}

		public byte GetColumnValueByIndex(ref float outValue, UInt32 dwType, UInt32 dwTableIndex, UInt32 dwRecordIndex, UInt32 dwColumnIndex)
		{
			byte byResult = (byte)TDB_SYSTEM_FALG.NO_PROBLEM;

			TdbTable pkTdbTable = GetTdbTable(dwType, dwTableIndex, ref byResult);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			return pkTdbTable.GetColumnValueByIndex(ref outValue, dwRecordIndex, dwColumnIndex);
		}

		public byte GetColumnValueByIndex(ref StringClass outValue, UInt32 dwType, UInt32 dwTableIndex, UInt32 dwRecordIndex, UInt32 dwColumnIndex)
		{
			byte byResult = 0;

			TdbTable pkTdbTable = GetTdbTable(dwType, dwTableIndex, ref byResult);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			return pkTdbTable.GetColumnValueByIndex(ref outValue, dwRecordIndex, dwColumnIndex);
		}

		public byte GetColumnValueByUnique(ref RECORD_DATA outRecordData, UInt32 dwType, UInt32 dwTableIndex, UInt32 dwRecordUnique, UInt32 dwColumnIndex)
		{
			byte byResult = (byte)TDB_SYSTEM_FALG.NO_PROBLEM;

			TdbTable pkTdbTable = GetTdbTable(dwType, dwTableIndex, ref byResult);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			return pkTdbTable.GetColumnValueByUnique(ref outRecordData, dwRecordUnique, dwColumnIndex);
		}

		public byte GetColumnValueByUnique(ref UInt32 outValue, UInt32 dwType, UInt32 dwTableIndex, UInt32 dwRecordUnique, UInt32 dwColumnIndex)
		{
			byte byResult = (byte)TDB_SYSTEM_FALG.NO_PROBLEM;

			TdbTable pkTdbTable = GetTdbTable(dwType, dwTableIndex, ref byResult);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			return pkTdbTable.GetColumnValueByUnique(ref outValue, dwRecordUnique, dwColumnIndex);
		}

		public byte GetColumnValueByUnique(ref float outValue, UInt32 dwType, UInt32 dwTableIndex, UInt32 dwRecordUnique, UInt32 dwColumnIndex)
		{
			byte byResult = (byte)TDB_SYSTEM_FALG.NO_PROBLEM;

			TdbTable pkTdbTable = GetTdbTable(dwType, dwTableIndex, ref byResult);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			return pkTdbTable.GetColumnValueByUnique(ref outValue, dwRecordUnique, dwColumnIndex);
		}

		public byte GetColumnValueByUnique(ref StringClass outValue, UInt32 dwType, UInt32 dwTableIndex, UInt32 dwRecordUnique, UInt32 dwColumnIndex)
		{
			byte byResult = (byte)TDB_SYSTEM_FALG.NO_PROBLEM;

			TdbTable pkTdbTable = GetTdbTable(dwType, dwTableIndex, ref byResult);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			return pkTdbTable.GetColumnValueByUnique(ref outValue, dwRecordUnique, dwColumnIndex);
		}

		/// <summary>
		/// Converts a record index into its unique, which the ByUnique getters accept.
		/// </summary>
		public byte GetRecordUniqueByIndex(ref UInt32 dwUnique, UInt32 dwType, UInt32 dwTableIndex, UInt32 dwRecordIndex)
		{
			byte byResult = 0;

			TdbTable pkTable = GetTdbTable(dwType, dwTableIndex, ref byResult);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			return pkTable.GetRecordUniqueByIndex(ref dwUnique, dwRecordIndex);
		}
		
		/// <summary>
		/// dwCount keeps its old value when the table is missing; the count comes from the file
		/// headers, not from the records stored.
		/// </summary>
		public byte GetRecordCount(ref UInt32 dwCount, UInt32 dwType, UInt32 dwTableIndex)
		{
			byte byResult = 0;
			TdbTable pkTable = GetTdbTable(dwType, dwTableIndex, ref byResult);

			if (byResult == (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				dwCount = pkTable.GetRecordCount();
			}

			return byResult;
		}

		/// <summary>
		/// Counts the table's column names, not the columns of one record.
		/// </summary>
		public byte GetColumnCount(ref UInt32 dwCount, UInt32 dwType, UInt32 dwTableIndex)
		{
			byte byResult = 0;
			TdbTable pkTable = GetTdbTable(dwType, dwTableIndex, ref byResult);

			if (byResult == (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				dwCount = pkTable.GetColumnCount();
			}

			return byResult;
		}

		public byte GetColumnCountByIndex(ref UInt32 dwCount, UInt32 dwType, UInt32 dwTableIndex, UInt32 dwRecordIndex)
		{
			byte byResult = 0;

			TdbTable pkTable = GetTdbTable(dwType, dwTableIndex, ref byResult);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			return pkTable.GetColumnCountByIndex(ref dwCount, dwRecordIndex);
		}

		public byte GetColumnCountByUnique(ref UInt32 dwCount, UInt32 dwType, UInt32 dwTableIndex, UInt32 dwRecordUnique)
		{
			byte byResult = 0;

			TdbTable pkTable = GetTdbTable(dwType, dwTableIndex, ref byResult);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return byResult;
			}

			return pkTable.GetColumnCountByUnique(ref dwCount, dwRecordUnique);
		}

		/// <summary>
		/// byResult is reset to NO_PROBLEM first; null comes back with the code from whichever
		/// level failed.
		/// </summary>
		public TDBRecordData GetRecordDataByIndex(ref byte byResult, UInt32 dwType, UInt32 dwTableIndex, UInt32 dwRecordIndex)
		{
			byResult = (byte)TDB_SYSTEM_FALG.NO_PROBLEM;

			TdbTable pkTable = GetTdbTable(dwType, dwTableIndex, ref byResult);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return null;
			}

			return pkTable.GetRecordDataByIndex(ref byResult, dwRecordIndex);
		}

		public TDBRecordData GetRecordDataByUID(ref byte byResult, UInt32 dwType, UInt32 dwTableIndex, UInt32 dwUID)
		{
			byResult = (byte)TDB_SYSTEM_FALG.NO_PROBLEM;

			TdbTable pkTable = GetTdbTable(dwType, dwTableIndex, ref byResult);

			if (byResult != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
			{
				return null;
			}

			return pkTable.GetRecordDataByUID(ref byResult, dwUID);
		}

		/// <summary>
		/// Drops every table of every type; later lookups return CANNOT_FIND_TDB_TYPE until tables
		/// are stored again.
		/// </summary>
		public void ClearAllTdbTable()
		{
			m_mapTdbTable.Clear();
		}

		/// <summary>
		/// Checks the type before the index, so a missing type reports CANNOT_FIND_TDB_TYPE even if
		/// the index would also be missing; byResult is set on every path.
		/// </summary>
		private TdbTable GetTdbTable(UInt32 dwType, UInt32 dwTableIndex, ref byte byResult)
		{
			Dictionary<UInt32, TdbTable> mapTdbTable = null;

			if (m_mapTdbTable.TryGetValue(dwType, out mapTdbTable) == false)
			{
				byResult = (byte)TDB_SYSTEM_FALG.CANNOT_FIND_TDB_TYPE;

				return null;
			}

			TdbTable pkTable = null;

			if (mapTdbTable.TryGetValue(dwTableIndex, out pkTable) == false)
			{
				byResult = (byte)TDB_SYSTEM_FALG.CANNOT_FIND_TDB_TABLE_INDEX;

				return null;
			}

			byResult = (byte)TDB_SYSTEM_FALG.NO_PROBLEM;

			return pkTable;
		}
	}
}
