/*
 * Builds .tdb file images in memory for the loader tests. An image starts with a header of column
 * count, record count and record size, followed by each column's name and type. Then comes a block
 * of every record ID, followed by all row values. BinaryWriter writes everything little-endian,
 * with UTF-16 text in fixed-width char fields. Items fills the standard five-column layout, and
 * Save writes the bytes to a temp file.
 */
using System;
using System.IO;
using System.Text;
using TDBLoader;

// Writes the small .tdb files the tests read (layout in JOBS.md).
static class TdbFile
{
	public static readonly string[] Names = { "Name", "Desc", "Story", "Level", "Rate" };
	public static readonly TDB_TYPE[] Types = { TDB_TYPE.TDB_TEXT_SHORT, TDB_TYPE.TDB_TEXT_MEDIUM, TDB_TYPE.TDB_TEXT_LARGE, TDB_TYPE.TDB_NUMBER, TDB_TYPE.TDB_FLOAT };

	// Each row: record ID, then one value per column.
	public static byte[] Make(string[] names, TDB_TYPE[] types, params object[][] rows)
	{
		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms, Encoding.Unicode);
		uint size = 0;
		foreach (TDB_TYPE t in types)
			size += (uint)(t == TDB_TYPE.TDB_TEXT_SHORT ? 64 : t == TDB_TYPE.TDB_TEXT_MEDIUM ? 128 : t == TDB_TYPE.TDB_TEXT_LARGE ? 512 : 4);
		w.Write((uint)names.Length);
		w.Write((uint)rows.Length);
		w.Write(size);
		for (int i = 0; i < names.Length; i++)
		{
			Text(w, names[i], 32);
			w.Write((uint)types[i]);
		}
		foreach (object[] row in rows)
			w.Write((uint)row[0]);
		foreach (object[] row in rows)
			for (int i = 0; i < types.Length; i++)
				switch (types[i])
				{
					case TDB_TYPE.TDB_TEXT_SHORT: Text(w, (string)row[i + 1], 32); break;
					case TDB_TYPE.TDB_TEXT_MEDIUM: Text(w, (string)row[i + 1], 64); break;
					case TDB_TYPE.TDB_TEXT_LARGE: Text(w, (string)row[i + 1], 256); break;
					case TDB_TYPE.TDB_NUMBER: w.Write((uint)row[i + 1]); break;
					case TDB_TYPE.TDB_FLOAT: w.Write((float)row[i + 1]); break;
				}
		return ms.ToArray();
	}

	public static byte[] Items(params uint[] ids)
	{
		object[][] rows = new object[ids.Length][];
		for (int i = 0; i < ids.Length; i++)
			rows[i] = new object[] { ids[i], "Item" + ids[i], "Desc" + ids[i], "Story" + ids[i], ids[i] * 2, ids[i] / 4f };
		return Make(Names, Types, rows);
	}

	public static string Save(byte[] data)
	{
		string path = Path.GetTempFileName();
		File.WriteAllBytes(path, data);
		return path;
	}

	static void Text(BinaryWriter w, string s, int count)
	{
		// Pads with NUL chars to the fixed width; with Encoding.Unicode each char is written as 2
		// bytes.
		w.Write(s.PadRight(count, '\0').ToCharArray());
	}
}
