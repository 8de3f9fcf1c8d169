/*
 * Loads four numeric tables (ints, longs, floats, doubles) from an embedded manifest resource on
 * first use and serves them by index, and rebuilds typed arrays from byte blobs. The nested Tables
 * singleton is built in its static constructor: it opens the resource by the name from
 * DecodeString, passes the stream through ResourceDecoder.Decode, and Load reads four
 * count-prefixed sections in fixed order. Deserialize runs a byte array through the same decoder
 * and hands the result to ReadObject.
 */
using System;
using System.IO;
using System.Reflection;

internal class ResourceData
{
	private sealed class Tables
	{
		private static readonly NameProvider resourceName;

		public static readonly Tables Instance;

		internal int[] Ints;

		internal long[] Longs;

		internal float[] Floats;

		internal double[] Doubles;

		static Tables()
		{
			// resourceName must be assigned before Instance is created because the instance
			// constructor calls it; swapping these two lines would throw a NullReferenceException.
			resourceName = DecodeString;
			Instance = new Tables();
		}

		private Tables()
		{
			Stream stream = ResourceDecoder.Decode(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName()));
			Load(stream);
		}

		private void Load(Stream stream)
		{
			BinaryReader binaryReader = new BinaryReader(stream);
			// Each section count is stored XOR-masked with its own constant; a decoded count of
			// zero or less leaves that array null, so any getter for that section then throws.
			int num = binaryReader.ReadInt32() ^ 0x255528B8;
			if (num > 0)
			{
				Ints = new int[num];
				// Fills from the last index down, so with a count of 3 the first value read lands
				// in Ints[2].
				while (--num >= 0)
				{
					Ints[num] = binaryReader.ReadInt32() ^ 0x3EC303DE;
				}
			}
			num = binaryReader.ReadInt32() ^ 0x0A799D4B;
			if (num > 0)
			{
				Longs = new long[num];
				while (--num >= 0)
				{
					// Only ints and longs are masked per element; floats and doubles are read as
					// stored.
					Longs[num] = binaryReader.ReadInt64() ^ 0x1E24B10DL;
				}
			}
			num = binaryReader.ReadInt32() ^ 0x2DE26A11;
			if (num > 0)
			{
				Floats = new float[num];
				while (--num >= 0)
				{
					Floats[num] = binaryReader.ReadSingle();
				}
			}
			num = binaryReader.ReadInt32() ^ 0x7185D165;
			if (num > 0)
			{
				Doubles = new double[num];
				while (--num >= 0)
				{
					Doubles[num] = binaryReader.ReadDouble();
				}
			}
		}

		internal static Array ReadObject(Stream stream)
		{
			BinaryReader binaryReader = new BinaryReader(stream);
			// Record layout is masked element count, type name, kind byte, then elements; kinds 1
			// and 2 return byte[] and char[] directly without resolving the type name.
			int num = binaryReader.ReadInt32() ^ 1098788252;
			string typeName = binaryReader.ReadString();
			byte kind = binaryReader.ReadByte();
			if (kind == 1)
			{
				byte[] array = new byte[num];
				binaryReader.Read(array, 0, num);
				return array;
			}
			if (kind == 2)
			{
				return binaryReader.ReadChars(num);
			}
			// throwOnError makes an unresolvable type name fail here rather than returning null.
			Array array2 = Array.CreateInstance(Type.GetType(typeName, throwOnError: true), num);
			ReadValues(kind, array2, num, binaryReader);
			return array2;
		}

		private static void ReadValues(byte kind, Array target, int size, BinaryReader binaryReader)
		{
			for (int num = 0; num < size; num++)
			{
				object obj;
				switch (kind)
				{
				case 3:
					obj = binaryReader.ReadBoolean();
					break;
				case 4:
					obj = binaryReader.ReadDouble();
					break;
				case 5:
					obj = binaryReader.ReadInt16();
					break;
				case 6:
					obj = binaryReader.ReadInt32();
					break;
				case 7:
					obj = binaryReader.ReadInt64();
					break;
				case 8:
					obj = binaryReader.ReadSByte();
					break;
				case 9:
					obj = binaryReader.ReadSingle();
					break;
				case 10:
					obj = binaryReader.ReadUInt16();
					break;
				case 11:
					obj = binaryReader.ReadUInt32();
					break;
				case 12:
					obj = binaryReader.ReadUInt64();
					break;
				case 13:
					obj = binaryReader.ReadDecimal();
					break;
				default:
					// Kinds outside 3 to 13 have no reader and stop the whole read.
					throw new InvalidOperationException();
				}
				target.SetValue(obj, num);
			}
		}
	}

	private delegate string NameProvider();

	public ResourceData()
	{
	}

	/// <summary>
	/// The first call to any getter triggers the one-time table load; an index outside the table
	/// throws IndexOutOfRangeException.
	/// </summary>
	public static int GetInt(int index)
	{
		return Tables.Instance.Ints[index];
	}

	public static long GetLong(int index)
	{
		return Tables.Instance.Longs[index];
	}

	public static float GetFloat(int index)
	{
		return Tables.Instance.Floats[index];
	}

	public static double GetDouble(int index)
	{
		return Tables.Instance.Doubles[index];
	}

	public static Array Deserialize(byte[] data)
	{
		// The finally block disposes the decoded stream even when ReadObject throws partway.
		Stream stream = ResourceDecoder.Decode(new MemoryStream(data));
		try
		{
			return Tables.ReadObject(stream);
		}
		finally
		{
			if (stream != null)
			{
				stream.Dispose();
			}
		}
	}

	public static string DecodeString()
	{
		// Each character is XORed with 0x96 to produce the manifest resource name used by the
		// Tables constructor.
		char[] array = "áïòüÅ".ToCharArray();
		int num = array.Length;
		while (--num >= 0)
		{
			array[num] = (char)((uint)array[num] ^ 0x96u);
		}
		return new string(array);
	}
}
