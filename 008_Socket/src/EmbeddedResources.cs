/*
 * Serves numeric constants and typed arrays from an encoded embedded resource. On first use, the
 * static constructor of EmbeddedData builds one shared instance. It decodes the manifest resource
 * whose name GetResourceName rebuilds, and the Get methods index that instance's arrays. LoadArray
 * instead decodes a byte array passed by the caller and reads one typed array from it.
 */
using System;
using System.IO;
using System.Reflection;

internal class EmbeddedResources {
 public static int GetInt(int index) {
  // An index outside the loaded range throws, and a table whose stored count was not positive
  // stays null.
  return EmbeddedData.Instance.Ints[index];
 }

 public static long GetLong(int index) {
  return EmbeddedData.Instance.Longs[index];
 }

 public static float GetFloat(int index) {
  return EmbeddedData.Instance.Floats[index];
 }

 public static double GetDouble(int index) {
  return EmbeddedData.Instance.Doubles[index];
 }

 public static Array LoadArray(byte[] data) {
  // The decoded stream is disposed in the finally block even when ReadArray throws.
  Stream stream = ResourceDecoder.Decode(new MemoryStream(data));
  try {
   return EmbeddedData.ReadArray(stream);
  } finally {
   if (stream != null) {
    stream.Dispose();
   }
  }
 }

 public static string GetResourceName() {
  char[] chars = "×ÎÔÍ".ToCharArray();
  int index = chars.Length;
  // Each char is XORed with 152, walking from the last char to the first.
  while (--index >= 0) {
   chars[index] = (char)(chars[index] ^ 152);
  }
  return new string(chars);
 }

 private delegate string ResourceNameGetter();

 private sealed class EmbeddedData {
  readonly static ResourceNameGetter resourceNameGetter = GetResourceName;

  public static readonly EmbeddedData Instance;

  internal int[] Ints;

  internal long[] Longs;

  internal float[] Floats;

  internal double[] Doubles;

  /// <summary>
  /// Runs once per AppDomain, so the resource is decoded only when a Get method first touches
  /// Instance.
  /// </summary>
  static EmbeddedData() {
   Instance = new EmbeddedData();
  }

  EmbeddedData() {
   Stream stream = ResourceDecoder.Decode(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNameGetter()));
   Load(stream);
  }

  /// <summary>
  /// Reads four sections in a fixed order: ints, longs, floats, doubles. Each section starts with a
  /// count XORed with its own mask. Int and long elements are also masked, while floats and doubles
  /// are stored raw. Elements fill from the last index down, so with a count of 3 the first value
  /// read lands at index 2.
  /// </summary>
  void Load(Stream stream) {
   BinaryReader reader = new BinaryReader(stream);

   int count = reader.ReadInt32() ^ 67655902;
   if (count > 0) {
    Ints = new int[count];
    while (--count >= 0) {
     Ints[count] = reader.ReadInt32() ^ 474453754;
    }
   }

   count = reader.ReadInt32() ^ 49761481;
   // After the inner loop, count is -1, so this outer loop body runs at most once.
   while (count > 0) {
    Longs = new long[count];
    while (--count >= 0) {
     Longs[count] = reader.ReadInt64() ^ 863913573L;
    }
   }

   count = reader.ReadInt32() ^ 1482317522;
   while (count > 0) {
    Floats = new float[count];
    while (--count >= 0) {
     Floats[count] = reader.ReadSingle();
    }
   }

   count = reader.ReadInt32() ^ 1259174552;
   while (count > 0) {
    Doubles = new double[count];
    while (--count >= 0) {
     Doubles[count] = reader.ReadDouble();
    }
   }
  }

  internal static Array ReadArray(Stream stream) {
   BinaryReader reader = new BinaryReader(stream);
   // The stream holds a masked length, then a type name, then a kind byte that selects the element
   // reader.
   int length = reader.ReadInt32() ^ 1675224241;
   string typeName = reader.ReadString();
   byte kind = reader.ReadByte();
   if (kind == 1) {
    byte[] bytes = new byte[length];
    reader.Read(bytes, 0, length);
    return bytes;
   }
   if (kind == 2) {
    return reader.ReadChars(length);
   }
   // For kinds 3 to 13 the type name must resolve, because the true argument makes GetType throw
   // otherwise. Each value read must also fit the element type for SetValue to accept it.
   var array = Array.CreateInstance(Type.GetType(typeName, true), length);
   FillArray(kind, array, length, reader);
   return array;
  }

  static void FillArray(byte kind, Array array, int length, BinaryReader reader) {
   for (int index = 0; index < length; index++) {
    object value;
    switch (kind) {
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
    // With a length of zero no element is read, so an unknown kind throws only when there is at
    // least one element.
    default:
     throw new InvalidOperationException();
    }
    array.SetValue(value, index);
   }
  }
 }
}
