/*
 * Checks the TDBLoader classes against .tdb images from TdbFile. It covers loading by path, by
 * stream and from registered file lists, and lookups by record index or unique ID for each value
 * type. It also covers the result code of each failure and the helper types TDBRecordData, Vector
 * and ClassArraySet. LoadItems loads the given ids under a chosen type and table number and
 * returns the table manager. Every lookup returns a byte result code that is compared with OK, and
 * values come back through ref parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TDBLoader;
using Xunit;

public class TdbTests
{
	/// <summary>
	/// Result codes are bytes, so the enum value is cast once here for the comparisons.
	/// </summary>
	const byte OK = (byte)TDB_SYSTEM_FALG.NO_PROBLEM;

	static TDBTableManager LoadItems(uint dwType, uint dwTable, params uint[] ids)
	{
		TDBManager manager = new TDBManager();
		// The image is written to a temp file, and its path is passed by ref as the loader
		// requires.
		string path = TdbFile.Save(TdbFile.Items(ids));
		Assert.Equal(OK, manager.LoadTdbFile(dwType, ref path, dwTable));
		return manager.GetTDBTableManager();
	}

	[Fact]
	public void LoadTdbFile_FromFile_StoresEveryRecord()
	{
		TDBTableManager tables = LoadItems(1, 1, 100, 200);

		uint count = 0, level = 0;
		Assert.Equal(OK, tables.GetRecordCount(ref count, 1, 1));
		Assert.Equal(2u, count);
		// Column 3 is Level, twice the ID, so unique 200 gives 400; this looks the record up by
		// unique ID rather than by position.
		Assert.Equal(OK, tables.GetColumnValueByUnique(ref level, 1, 1, 200, 3));
		Assert.Equal(400u, level);
	}

	[Fact]
	public void LoadTdbFile_FromStream_ReadsFromItsPosition()
	{
		MemoryStream stream = new MemoryStream();
		stream.Write(new byte[] { 9, 9, 9 });
		stream.Write(TdbFile.Items(7));
		// Three junk bytes precede the file. Loading must start at Position 3, not at the start of
		// the stream.
		stream.Position = 3;
		TDBManager manager = new TDBManager();

		Assert.Equal(OK, manager.LoadTdbFile(2, stream, 5));

		StringClass name = new StringClass();
		// Arguments are type, table, record index and column; record 0, column 0 is Name.
		Assert.Equal(OK, manager.GetTDBTableManager().GetColumnValueByIndex(ref name, 2, 5, 0, 0));
		Assert.Equal("Item7", name.m_string);
	}

	[Fact]
	public void RegisteredFiles_LoadConsecutiveTableNumbers_AndShareOneTable()
	{
		TDBManager manager = new TDBManager();
		string[] files = { TdbFile.Save(TdbFile.Items(1, 2)), TdbFile.Save(TdbFile.Items(3)), TdbFile.Save(TdbFile.Items(4)), TdbFile.Save(TdbFile.Items(5)) };
		// Four files under type 9: two for table 3 and one each for tables 4 and 6.
		manager.AddFileNameByType(9, ref files[0], 3);
		manager.AddFileNameByType(9, ref files[1], 3);
		manager.AddFileNameByType(9, ref files[2], 4);
		manager.AddFileNameByType(9, ref files[3], 6);

		Assert.Equal(4, manager.GetFileNameByType(9).Count);
		// The list keeps registration order, so entry 2 is the file for table 4.
		Assert.Equal(files[2], manager.GetFileNameByType(9)[2].strFileName);
		Assert.Null(manager.GetFileNameByType(8));
		// Passing only the type loads every file registered for it.
		Assert.Equal(OK, manager.LoadTdbFile(9));

		TDBTableManager tables = manager.GetTDBTableManager();
		uint count = 0, unique = 0;
		Assert.Equal(OK, tables.GetRecordCount(ref count, 9, 3));
		// Table 3 holds IDs 1 and 2 from the first file and 3 from the second, so record index 2
		// has unique 3.
		Assert.Equal(3u, count);
		Assert.Equal(OK, tables.GetRecordUniqueByIndex(ref unique, 9, 3, 2));
		Assert.Equal(3u, unique);
		Assert.Equal(OK, tables.GetRecordCount(ref count, 9, 4));
		Assert.Equal(1u, count);
		// The table 6 lookup reports CANNOT_FIND_TDB_TABLE_INDEX, although a file was registered
		// for it and LoadTdbFile returned OK.
		Assert.Equal((byte)TDB_SYSTEM_FALG.CANNOT_FIND_TDB_TABLE_INDEX, tables.GetRecordCount(ref count, 9, 6));
		// Type 8 has no registered files, so loading by type fails with its own code.
		Assert.Equal((byte)TDB_SYSTEM_FALG.CANNOT_FIND_TDB_FILE_NAME_BY_TYPE, manager.LoadTdbFile(8));
	}

	[Fact]
	public void TableManager_AnswersEveryLookup()
	{
		TDBTableManager tables = LoadItems(1, 1, 100, 200);
		StringClass text = new StringClass();
		uint number = 0, unique = 0, count = 0;
		float single = 0;
		RECORD_DATA data = new RECORD_DATA();

		Assert.Equal(OK, tables.GetColumnValueByIndex(ref text, 1, 1, 1, 0));
		Assert.Equal("Item200", text.m_string);
		Assert.Equal(OK, tables.GetColumnValueByIndex(ref text, 1, 1, 0, 1));
		Assert.Equal("Desc100", text.m_string);
		Assert.Equal(OK, tables.GetColumnValueByUnique(ref text, 1, 1, 100, 2));
		Assert.Equal("Story100", text.m_string);
		Assert.Equal(OK, tables.GetColumnValueByIndex(ref number, 1, 1, 0, 3));
		Assert.Equal(200u, number);
		// Rate is ID / 4: record 1 (ID 200) gives 50, and ID 100 gives 25.
		Assert.Equal(OK, tables.GetColumnValueByIndex(ref single, 1, 1, 1, 4));
		Assert.Equal(50f, single);
		Assert.Equal(OK, tables.GetColumnValueByUnique(ref single, 1, 1, 100, 4));
		Assert.Equal(25f, single);
		// RECORD_DATA receives the column's type tag along with the value in the field that
		// matches that type.
		Assert.Equal(OK, tables.GetColumnValueByIndex(ref data, 1, 1, 1, 3));
		Assert.Equal(TDB_TYPE.TDB_NUMBER, data.DataType);
		Assert.Equal(400u, data.IntegerValue);
		Assert.Equal(OK, tables.GetColumnValueByUnique(ref data, 1, 1, 100, 1));
		Assert.Equal("Desc100", data.StringValue.m_string);
		Assert.Equal(OK, tables.GetColumnValueByUnique(ref data, 1, 1, 200, 4));
		Assert.Equal(50f, data.SingleValue);

		Assert.Equal(OK, tables.GetRecordUniqueByIndex(ref unique, 1, 1, 1));
		Assert.Equal(200u, unique);
		// Column count can be asked per record, by index or by unique ID, and gives 5 either way.
		Assert.Equal(OK, tables.GetColumnCountByIndex(ref count, 1, 1, 0));
		Assert.Equal(5u, count);
		count = 0;
		Assert.Equal(OK, tables.GetColumnCountByUnique(ref count, 1, 1, 200));
		Assert.Equal(5u, count);

		// result starts at 99, so reading OK afterwards proves the call wrote it.
		byte result = 99;
		TDBRecordData record = tables.GetRecordDataByIndex(ref result, 1, 1, 1);
		Assert.Equal(OK, result);
		Assert.Equal(OK, record.GetValue(ref number, 3));
		Assert.Equal(400u, number);
		Assert.NotNull(tables.GetRecordDataByUID(ref result, 1, 1, 100));
		Assert.Equal(OK, result);
	}

	[Fact]
	public void ColumnNames_ComeBackFromFileAndStream()
	{
		TDBTableManager tables = LoadItems(1, 1, 100);
		TDBManager manager = new TDBManager();
		Assert.Equal(OK, manager.LoadTdbFile(1, new MemoryStream(TdbFile.Items(5)), 2));

		foreach (TDBTableManager t in new[] { tables, manager.GetTDBTableManager() })
		{
			// Table 1 came from the file loader and table 2 from the stream loader, both under
			// type 1.
			uint table = t == tables ? 1u : 2u, count = 0;
			StringClass name = new StringClass();
			Assert.Equal(OK, t.GetColumnCount(ref count, 1, table));
			Assert.Equal(5u, count);
			for (uint i = 0; i < 5; i++)
			{
				Assert.Equal(OK, t.GetColumnNameByIndex(1, table, i, ref name));
				Assert.Equal(TdbFile.Names[i], name.m_string);
			}
			// Index 5 is one past the five columns.
			Assert.Equal((byte)TDB_SYSTEM_FALG.FIELD_INDEX_OVER, t.GetColumnNameByIndex(1, table, 5, ref name));
		}
	}

	[Fact]
	public void ColumnNames_FilesSharingATable_GiveEachNameOnce()
	{
		TDBManager manager = new TDBManager();
		string first = TdbFile.Save(TdbFile.Items(1)), second = TdbFile.Save(TdbFile.Items(2));
		manager.AddFileNameByType(3, ref first, 1);
		manager.AddFileNameByType(3, ref second, 1);
		// Both files load into table 1. The column names must not be doubled, so the count stays 5
		// and index 4 is still Rate.
		Assert.Equal(OK, manager.LoadTdbFile(3));

		uint count = 0;
		StringClass name = new StringClass();
		Assert.Equal(OK, manager.GetTDBTableManager().GetColumnCount(ref count, 3, 1));
		Assert.Equal(5u, count);
		Assert.Equal(OK, manager.GetTDBTableManager().GetColumnNameByIndex(3, 1, 4, ref name));
		Assert.Equal("Rate", name.m_string);
	}

	[Fact]
	public void FileLoadManager_CountersHoldTheHeader()
	{
		TDBFileLoadManager loader = new TDBFileLoadManager();
		string path = TdbFile.Save(TdbFile.Items(1, 2, 3));
		// After a load, the loader's counters hold the header of the file just read: 5 columns, 3
		// records and 712 bytes per record.
		Assert.Equal(OK, loader.LoadTdbFile(new TdbTable(), ref path, 1, 1));
		Assert.Equal(5u, loader.dwColumCount);
		Assert.Equal(3u, loader.dwRecordCount);
		Assert.Equal(64u + 128 + 512 + 4 + 4, loader.dwRecordSize);

		byte[] two = TdbFile.Make(new[] { "A", "B" }, new[] { TDB_TYPE.TDB_NUMBER, TDB_TYPE.TDB_FLOAT }, new object[] { 1u, 2u, 3f });
		TdbTable table = new TdbTable();
		Assert.Equal(OK, loader.LoadTdbFile(table, new MemoryStream(two), 1, 1));
		Assert.Equal(2u, loader.dwColumCount);
		Assert.Equal(1u, loader.dwRecordCount);
		// Two 4-byte columns give a record size of 8.
		Assert.Equal(8u, loader.dwRecordSize);
		Assert.Equal(1u, table.GetRecordCount());
	}

	[Fact]
	public void ResultCodes_ForEachFailedLookup()
	{
		TDBTableManager tables = LoadItems(1, 1, 100);
		uint number = 0;
		float single = 0;
		StringClass text = new StringClass();
		RECORD_DATA data = new RECORD_DATA();

		// Each lookup gets one argument wrong in turn: type 2, table 2, record index 1 of a
		// one-record table, and unique 101. The rest read a column as the wrong type; index 5 read
		// into RECORD_DATA also reports TDB_DATA_TYPE_ERROR.
		Assert.Equal((byte)TDB_SYSTEM_FALG.CANNOT_FIND_TDB_TYPE, tables.GetColumnValueByIndex(ref number, 2, 1, 0, 3));
		Assert.Equal((byte)TDB_SYSTEM_FALG.CANNOT_FIND_TDB_TABLE_INDEX, tables.GetColumnValueByIndex(ref number, 1, 2, 0, 3));
		Assert.Equal((byte)TDB_SYSTEM_FALG.RECORD_INDEX_OVER, tables.GetColumnValueByIndex(ref number, 1, 1, 1, 3));
		Assert.Equal((byte)TDB_SYSTEM_FALG.CANNOT_FIND_RECORD_UID, tables.GetColumnValueByUnique(ref number, 1, 1, 101, 3));
		Assert.Equal((byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR, tables.GetColumnValueByIndex(ref number, 1, 1, 0, 4));
		Assert.Equal((byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR, tables.GetColumnValueByIndex(ref single, 1, 1, 0, 3));
		Assert.Equal((byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR, tables.GetColumnValueByIndex(ref text, 1, 1, 0, 3));
		Assert.Equal((byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR, tables.GetColumnValueByIndex(ref data, 1, 1, 0, 5));

		// result starts as OK, so each failure code below is proven to be written by the call.
		byte result = OK;
		Assert.Null(tables.GetRecordDataByUID(ref result, 1, 1, 101));
		Assert.Equal((byte)TDB_SYSTEM_FALG.CANNOT_FIND_RECORD_UID, result);
		Assert.Null(tables.GetRecordDataByIndex(ref result, 1, 1, 1));
		Assert.Equal((byte)TDB_SYSTEM_FALG.RECORD_INDEX_OVER, result);
		Assert.Null(tables.GetRecordDataByIndex(ref result, 1, 3, 0));
		Assert.Equal((byte)TDB_SYSTEM_FALG.CANNOT_FIND_TDB_TABLE_INDEX, result);
	}

	[Fact]
	public void ResultCodes_ForBadFiles()
	{
		TDBManager manager = new TDBManager();
		// Two records with unique 4 make the load fail.
		Assert.Equal((byte)TDB_SYSTEM_FALG.DUPLICATION_UNIQUE, manager.LoadTdbFile(1, new MemoryStream(TdbFile.Items(4, 4)), 1));

		// TDB_END as a column type is refused. Its null value writes no bytes, because Make's
		// switch has no case for TDB_END.
		byte[] unknown = TdbFile.Make(new[] { "A", "B" }, new[] { TDB_TYPE.TDB_NUMBER, TDB_TYPE.TDB_END }, new object[] { 1u, 2u, null });
		Assert.Equal((byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR, manager.LoadTdbFile(1, new MemoryStream(unknown), 2));
	}

	[Fact]
	public void RecordData_ReadDirectly()
	{
		// Built directly with Add, one value and type per column, without any file.
		TDBRecordData record = new TDBRecordData(1, 1, 1);
		record.Add(7u, TDB_TYPE.TDB_NUMBER);
		record.Add(new StringClass { m_string = "a" }, TDB_TYPE.TDB_TEXT_SHORT);
		record.Add(2.5f, TDB_TYPE.TDB_FLOAT);
		record.Add(new StringClass { m_string = "b" }, TDB_TYPE.TDB_TEXT_LARGE);
		uint number = 0;
		float single = 0;
		StringClass text = null;

		Assert.Equal(4u, record.GetCoulmCount());
		Assert.Equal(OK, record.GetValue(ref number, 0));
		Assert.Equal(7u, number);
		Assert.Equal(OK, record.GetValue(ref single, 2));
		Assert.Equal(2.5f, single);
		Assert.Equal(OK, record.GetValue(ref text, 3));
		Assert.Equal("b", text.m_string);
		Assert.Equal("a", record.GetStrValue(1).m_string);
		// GetStrValue on a number column returns null rather than a code.
		Assert.Null(record.GetStrValue(0));
		Assert.Equal(TDB_TYPE.TDB_FLOAT, record.GetDataTypeByIndex(2));
		// Past the last column, the type reads as TDB_UNKNOWN.
		Assert.Equal(TDB_TYPE.TDB_UNKNOWN, record.GetDataTypeByIndex(4));

		Assert.Equal(OK, record.CheckStrDataType(3));
		Assert.Equal((byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR, record.CheckStrDataType(2));
		Assert.Equal((byte)TDB_SYSTEM_FALG.FIELD_INDEX_OVER, record.CheckStrDataType(4));
		Assert.Equal((byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR, record.GetValue(ref number, 2));
		Assert.Equal((byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR, record.GetValue(ref single, 0));
		Assert.Equal((byte)TDB_SYSTEM_FALG.FIELD_INDEX_OVER, record.GetValue(ref number, 4));

		// After AddIndexData, the same index 4 reports DATA_INDEX_OVER instead of
		// FIELD_INDEX_OVER.
		record.AddIndexData(5, TDB_TYPE.TDB_TEXT_MEDIUM);
		Assert.Equal((byte)TDB_SYSTEM_FALG.DATA_INDEX_OVER, record.CheckStrDataType(4));
	}

	[Fact]
	public void AssertString_AndStringType()
	{
		// Known codes map to fixed messages; OK, UNDEFINED_FLAG_VALUE and 4 come back as their
		// decimal number.
		Assert.Equal("UID 를 찾을 수 없음", TDBManager.GetAssertString((byte)TDB_SYSTEM_FALG.CANNOT_FIND_RECORD_UID));
		Assert.Equal("TDB 필드 배열 인덱스 오버", TDBManager.GetAssertString((byte)TDB_SYSTEM_FALG.FIELD_INDEX_OVER));
		Assert.Equal("0", TDBManager.GetAssertString(OK));
		Assert.Equal("17", TDBManager.GetAssertString((byte)TDB_SYSTEM_FALG.UNDEFINED_FLAG_VALUE));
		Assert.Equal("4", TDBManager.GetAssertString(4));

		RECORD_DATA data = new RECORD_DATA { DataType = TDB_TYPE.TDB_TEXT_MEDIUM };
		// TDB_TEXT_MEDIUM counts as a string type, and TDB_NUMBER does not.
		Assert.True(TDBManager.CheckStringType(ref data));
		data.DataType = TDB_TYPE.TDB_NUMBER;
		Assert.False(TDBManager.CheckStringType(ref data));
	}

	[Fact]
	public void Vector_HoldsUpToItsCapacity()
	{
		// Capacity 2 is fixed, so a third pushback fails instead of growing the vector.
		Vector<int> vector = new Vector<int>(2);
		Assert.True(vector.pushback(1));
		Assert.True(vector.pushback(2));
		Assert.False(vector.pushback(3));
		Assert.Equal(2u, vector.Size());
		Assert.Equal(2, vector.capacity());
		// The indexer accepts both uint and int positions.
		vector[1u] = 5;
		Assert.Equal(5, vector[1]);

		// Clear empties the vector and also leaves no room: pushback fails until SetSize gives it
		// capacity again.
		vector.Clear();
		Assert.Equal(0u, vector.Size());
		Assert.False(vector.pushback(1));
		vector.SetSize(3);
		Assert.True(vector.pushback(4));
		Assert.Equal(4, vector[0u]);
		// A default-constructed vector has no capacity at all.
		Assert.False(new Vector<int>().pushback(1));

		StringClass[] set = new StringClass[3];
		// Set fills the first 2 slots with new instances and leaves slot 2 null.
		ClassArraySet<StringClass>.Set(set, 2);
		Assert.NotNull(set[1]);
		Assert.Null(set[2]);
	}
}
