/*
 * Serves numeric constants and typed arrays that are read from an embedded manifest resource. The
 * nested DataTables singleton is built on first use. It takes the resource name from
 * GetResourceName, passes the resource stream through ResourceStreams.Filter and loads four
 * tables: ints, longs, floats and doubles. The Get* accessors index those tables. DeserializeArray
 * decodes a caller-supplied buffer through the same filter and ReadArray instead.
 */
using System;
using System.IO;
using System.Reflection;

internal class ResourceLoader
{
	public static int GetInt32(int index)
	{
		return DataTables.Instance.IntValues[index];
	}

	public static long GetInt64(int index)
	{
		return DataTables.Instance.LongValues[index];
	}

	public static float GetSingle(int index)
	{
		return DataTables.Instance.FloatValues[index];
	}

	public static double GetDouble(int index)
	{
		return DataTables.Instance.DoubleValues[index];
	}

	/// <summary>
	/// The buffer is filtered exactly like the embedded resource before decoding, and the using
	/// block disposes the filtered stream once the array is built.
	/// </summary>
	public static Array DeserializeArray(byte[] data)
	{
		using (Stream stream = ResourceStreams.Filter(new MemoryStream(data)))
		{
			return DataTables.ReadArray(stream);
		}
	}

	public static string GetResourceName()
	{
		// The name is rebuilt at run time by XORing each character with 142, walking from the last
		// index down to the first.
		char[] array = "ôÞâÁß".ToCharArray();
		int num = array.Length;
		while (--num >= 0)
		{
			array[num] = (char)(array[num] ^ 142);
		}
		return new string(array);
	}

	private sealed class DataTables
	{
		/// <summary>
		/// This must be assigned before Instance, because the private constructor calls it to
		/// locate the resource.
		/// </summary>
		private static readonly StringProvider resourceNameProvider;

		public static readonly DataTables Instance;

		/// <summary>
		/// A table stays null when its stored count is zero or negative, so the matching Get*
		/// accessor then throws NullReferenceException instead of IndexOutOfRangeException.
		/// </summary>
		internal int[] IntValues;

		internal long[] LongValues;

		internal float[] FloatValues;

		internal double[] DoubleValues;

		static DataTables()
		{
			resourceNameProvider = new StringProvider(GetResourceName);
			Instance = new DataTables();
		}

		private DataTables()
		{
			Stream stream = ResourceStreams.Filter(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNameProvider()));
			Load(stream);
		}

		private void Load(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			// Each count is stored XORed with its own constant. Elements are filled from the last
			// index down, so the stream holds them in reverse: with count 3 the reads land in
			// indices 2, 1, 0.
			int count = reader.ReadInt32() ^ 588168969;
			if (count > 0)
			{
				IntValues = new int[count];
				while (--count >= 0)
				{
					IntValues[count] = reader.ReadInt32() ^ 1616105701;
				}
			}
			count = reader.ReadInt32() ^ 356890840;
			if (count > 0)
			{
				LongValues = new long[count];
				while (--count >= 0)
				{
					LongValues[count] = reader.ReadInt64() ^ 1622823537L;
				}
			}
			count = reader.ReadInt32() ^ 668226683;
			if (count > 0)
			{
				FloatValues = new float[count];
				while (--count >= 0)
				{
					// Floats and doubles are stored without masking, unlike the int and long
					// tables.
					FloatValues[count] = reader.ReadSingle();
				}
			}
			count = reader.ReadInt32() ^ 1694861624;
			if (count > 0)
			{
				DoubleValues = new double[count];
				while (--count >= 0)
				{
					DoubleValues[count] = reader.ReadDouble();
				}
			}
		}

		/// <summary>
		/// The layout is a masked count, a type name, a kind byte, then the payload. Kinds 1 and 2
		/// return byte and char arrays directly and ignore the type name.
		/// </summary>
		internal static Array ReadArray(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			int count = reader.ReadInt32() ^ 1528595234;
			string typeName = reader.ReadString();
			byte kind = reader.ReadByte();
			if (kind == 1)
			{
				byte[] bytes = new byte[count];
				reader.Read(bytes, 0, count);
				return bytes;
			}
			if (kind == 2)
			{
				return reader.ReadChars(count);
			}
			// Type.GetType throws when the name does not resolve. The element type must accept the
			// boxed value that the kind produces, or SetValue fails.
			Array array = Array.CreateInstance(Type.GetType(typeName, throwOnError: true), count);
			FillArray(kind, array, count, reader);
			return array;
		}

		private static void FillArray(byte kind, Array array, int count, BinaryReader reader)
		{
			for (int i = 0; i < count; i++)
			{
				object value;
				switch (kind)
				{
				case 3:
					value = reader.ReadBoolean();
					break;
				case 4:
					value = reader.ReadDouble();
					break;
				case 5:
					value = reader.ReadInt16();
					break;
				case 6:
					value = reader.ReadInt32();
					break;
				case 7:
					value = reader.ReadInt64();
					break;
				case 8:
					value = reader.ReadSByte();
					break;
				case 9:
					value = reader.ReadSingle();
					break;
				case 10:
					value = reader.ReadUInt16();
					break;
				case 11:
					value = reader.ReadUInt32();
					break;
				case 12:
					value = reader.ReadUInt64();
					break;
				case 13:
					value = reader.ReadDecimal();
					break;
				// An unknown kind throws only when count is positive, because with zero elements
				// the loop body never runs.
				default:
					throw new InvalidOperationException();
				}
				array.SetValue(value, i);
			}
		}
	}

	private delegate string StringProvider();
}
