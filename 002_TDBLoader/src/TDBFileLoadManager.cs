/*
 * Reads one table file into a TdbTable. The file starts with three UInt32 values (dwColumCount,
 * dwRecordCount, dwRecordSize). Then each column has a fixed-width UTF-16 name and a UInt32 type
 * code, then each record has one UInt32 unique, and then each record's values follow column by
 * column. Both LoadTdbFile overloads fill the public counters from the header, set the table's
 * record count and hand the reader to the public SettingRecordData. That method walks the rest of
 * the data and calls the private overload once per value. Loading returns at the first error code,
 * and the table keeps whatever was stored before it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TDBLoader
{
	/// <summary>
	/// The public counters hold the header of the file read last.
	/// </summary>
	public class TDBFileLoadManager
	{
		/// <summary>
		/// dwColumCount and dwRecordCount bound the column and record loops of SettingRecordData.
		/// </summary>
		public UInt32 dwColumCount = 0;
		public UInt32 dwRecordCount = 0;
		public UInt32 dwRecordSize = 0;

		public TDBFileLoadManager()
		{
		}

		~TDBFileLoadManager()
		{

		}

		/// <summary>
		/// The file is closed when loading ends, even when it throws; a header shorter than 12 bytes
		/// makes ReadUInt32 throw EndOfStreamException.
		/// </summary>
		public byte LoadTdbFile(TdbTable pkTDBTable, ref string acFileName, UInt32 dwTDBType, UInt32 dwFileIndex)
		{
			using FileStream fs = new FileStream(acFileName, FileMode.Open, FileAccess.Read);

			// 스트림을 읽기 위한 BinaryReader 객체 생성( UTF8Encoding객체 생성해서 사용하면 한글 설정가능)
			BinaryReader br = new BinaryReader(fs, System.Text.Encoding.Unicode);

			dwColumCount = br.ReadUInt32();

			dwRecordCount = br.ReadUInt32();
			
			dwRecordSize = br.ReadUInt32();

			// SetRecordCount adds this count to the uniques the table already holds, so files
			// merged into one table sum up (10 then 5 gives 15). It must run before this file's
			// uniques are appended below.
			pkTDBTable.SetRecordCount(dwRecordCount);

			return SettingRecordData(pkTDBTable, br, dwTDBType, dwFileIndex, dwRecordCount, dwColumCount, dwRecordSize);
		}

		public byte LoadTdbFile(TdbTable pkTDBTable, Stream inputStream, UInt32 dwTDBType , UInt32 dwFileIndex)
		{
			// The reader is never disposed, so the caller's stream stays open; reading begins at
			// the stream's current position.
			BinaryReader br = new BinaryReader(inputStream, System.Text.Encoding.Unicode);

			dwColumCount = br.ReadUInt32();

			dwRecordCount = br.ReadUInt32();

			dwRecordSize = br.ReadUInt32();

			pkTDBTable.SetRecordCount(dwRecordCount);

			return SettingRecordData(pkTDBTable, br, dwTDBType, dwFileIndex, dwRecordCount, dwColumCount, dwRecordSize);
		}

		public byte SettingRecordData(TdbTable pkTdbTable, BinaryReader br, UInt32 dwTDBType, UInt32 dwFileIndex, UInt32 dwRecordCount, UInt32 dwColumCount , UInt32 dwRecordSize)
		{
			List<TDB_TYPE> listDataType = new List<TDB_TYPE>();

			List<UInt32> listRecordUnique = new List<uint>();

			for(UInt32 i = 0; i < dwColumCount; ++i)
			{
				// Unicode here is UTF-16, so each name char takes two bytes; only the text before
				// the first '\0' becomes the column name.
				char [] temp = br.ReadChars(TDBDefine.cnCulumnNameTextCount); // 32 문자 읽어온다 
				string str = new string(temp);
				pkTdbTable.SetColumNameByIndex(i, str.Split('\0')[0]);
				// The type code is cast without a range check; an unknown value surfaces as
				// TDB_DATA_TYPE_ERROR when a record's value in that column is read.
				TDB_TYPE data = (TDB_TYPE)br.ReadUInt32();

				listDataType.Add(data);
			}

			UInt32 dwRecordUnique = 0;

			// All uniques precede any record body, so they are registered in file order first and
			// kept in listRecordUnique to pair with the bodies by position.
			for (UInt32 i = 0; i < dwRecordCount; ++i)
			{

				dwRecordUnique = br.ReadUInt32();

				pkTdbTable.SetRecordUniqueByIndex(dwRecordUnique);

				listRecordUnique.Add(dwRecordUnique);
			}

			byte result = (byte)TDB_SYSTEM_FALG.NO_PROBLEM;
			//여기는 데이터를 설정하는 곳이다 
			for(UInt32 count = 0; count < dwRecordCount;++count)
			{
				TDBRecordData pkRecordData = new TDBRecordData(listRecordUnique[(Int32)count],dwTDBType,dwFileIndex);

				for(Int32 dwColum =0;dwColum < dwColumCount; ++dwColum)
				{
					TDB_TYPE eType = listDataType[dwColum];

					// Values must be read in column order; an error returns at once, leaving the
					// reader mid-record and this record unstored.
					result = SettingRecordData(pkRecordData, br, eType);

					if(result != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
					{
						return result;
					}
				}

				// A unique already in the table yields DUPLICATION_UNIQUE and ends the load,
				// although that unique was already appended to the table's list above.
				result = pkTdbTable.SetRecordData(pkRecordData,listRecordUnique[(Int32)count]);

				if (result != (byte)TDB_SYSTEM_FALG.NO_PROBLEM)
				{
					return result;
				}
			}

			return (byte)TDB_SYSTEM_FALG.NO_PROBLEM; // 여기까지 왔으면 모두다 읽어온 것이다 
		}

		/// <summary>
		/// Text columns read a fixed count of chars and keep the part before the first '\0', or all
		/// of them when none occurs; for example "AB" followed by nulls gives "AB". Numbers and
		/// floats read four bytes each.
		/// </summary>
		private byte SettingRecordData(TDBRecordData pkRecordData, BinaryReader br,TDB_TYPE eType)
		{
			switch (eType)
			{
				case TDB_TYPE.TDB_TEXT_SHORT:
					{
						char[] temp = br.ReadChars(TDBDefine.cnShortTextCount); // 32 문자 읽어온다 
						UInt32 NullIndex = TDBDefine.cnShortTextCount;
						for (UInt32 i = 0; i < TDBDefine.cnShortTextCount; ++i)
						{
							if (temp[i] == '\0')
							{
								NullIndex = i;
								break;
							}
						}
						StringClass data = new StringClass();
						data.m_string = new string(temp, 0, (Int32)NullIndex);

						pkRecordData.Add(data, eType);
					}
				break;
				case TDB_TYPE.TDB_TEXT_MEDIUM:
					{
						char[] temp = br.ReadChars(TDBDefine.cnMediumTextCount); // 64 문자 읽어온다 

						UInt32 NullIndex = TDBDefine.cnMediumTextCount;
						for (UInt32 i = 0; i < TDBDefine.cnMediumTextCount; ++i)
						{
							if (temp[i] == '\0')
							{
								NullIndex = i;
								break;
							}
						}

						StringClass data = new StringClass();
						data.m_string = new string(temp, 0, (Int32)NullIndex);

						pkRecordData.Add(data, eType);
					}
				break;
				case TDB_TYPE.TDB_TEXT_LARGE:
					{
						char[] temp = br.ReadChars(TDBDefine.cnLargeTextCount); // 256 문자 읽어온다 

						UInt32 NullIndex = TDBDefine.cnLargeTextCount;
						for (UInt32 i = 0; i < TDBDefine.cnLargeTextCount; ++i)
						{
							if (temp[i] == '\0')
							{
								NullIndex = i;
								break;
							}
						}
						StringClass data = new StringClass();
						data.m_string = new string(temp, 0, (Int32)NullIndex);

						pkRecordData.Add(data, eType);
					}
				break;
				case TDB_TYPE.TDB_NUMBER:
					{
						UInt32 dwTemp = br.ReadUInt32();

						pkRecordData.Add(dwTemp, eType);
					}
				break;
				case TDB_TYPE.TDB_FLOAT:
					{
						float fTemp = br.ReadSingle();

						pkRecordData.Add(fTemp, eType);
					}
				break;
				// TDB_UNKNOWN, TDB_END or any undefined code lands here without consuming bytes,
				// so the rest of the stream cannot be parsed.
				default:
				{ 
					return (byte)TDB_SYSTEM_FALG.TDB_DATA_TYPE_ERROR;
				}
			}

			return (byte)TDB_SYSTEM_FALG.NO_PROBLEM;
		}
	}
}
