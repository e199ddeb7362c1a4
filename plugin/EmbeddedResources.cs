/*
 * Loads numeric lookup tables from a manifest resource of the executing assembly and rebuilds
 * typed arrays from byte blobs. The nested table is built once, on first use of its static
 * Instance: the resource stream goes through ResourceStreams.Filter, then four count-prefixed
 * sections of int, long, float and double values are read, and the static getters index those
 * arrays. DeserializeArray sends a byte array through the same filter and reads a header of masked
 * length, type name and element code before the elements. The resource name comes from
 * GetManifestResourceName through a delegate the table holds.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;

#pragma warning disable

internal class EmbeddedResources
{
    /// <summary>
    /// Get int value of assembly's resource, given its index.
    /// </summary>
    public static int GetIntValue(int index)
    {
        // None of the four getters checks the index, so an out-of-range index throws
        // IndexOutOfRangeException. If a section's decoded count was zero or less, its array stays
        // null and every call for that type throws NullReferenceException.
        return ResourceTable.Instance.Int32Values[index];
    }

    /// <summary>
    /// Get long value of assembly's resource, given its index.
    /// </summary>
    public static long GetLongValue(int index)
    {
        return ResourceTable.Instance.Int64Values[index];
    }

    /// <summary>
    /// Get float value of assembly's resource, given its index.
    /// </summary>
    public static float GetFloatValue(int index)
    {
        return ResourceTable.Instance.SingleValues[index];
    }

    /// <summary>
    /// Get double value of assembly's resource, given its index.
    /// </summary>
    public static double GetDoubleValue(int index)
    {
        return ResourceTable.Instance.DoubleValues[index];
    }

    /// <summary>
    /// Read serialized array from a byte array.
    /// </summary>
    public static Array DeserializeArray(byte[] data)
    {
        // The filtered stream is disposed in finally even when ReadArray throws.
        Stream stream = ResourceStreams.Filter(new MemoryStream(data));
        try
        {
            return ResourceTable.ReadArray(stream);
        }
        finally
        {
            if (stream != null)
            {
                stream.Dispose();
            }
        }
    }

    public static string GetManifestResourceName()
    {
        // Each character is XORed with 105, walking from the last index down to 0. The resulting
        // string names the resource that ResourceTable loads.
        char[] array = ".\u001f\u0002#".ToCharArray();
        int num = array.Length;
        while (--num >= 0)
        {
            array[num] = (char)(array[num] ^ 105);
        }
        return new string(array);
    }

    private sealed class ResourceTable
    {
        /// <summary>
        /// Static field initializers run in textual order, so this must stay above Instance. If it
        /// were below, the constructor would call a null delegate.
        /// </summary>
        private static readonly NameProvider nameProvider = new NameProvider(GetManifestResourceName);

        public static readonly ResourceTable Instance = new ResourceTable();

        internal int[] Int32Values;
        internal long[] Int64Values;
        internal float[] SingleValues;
        internal double[] DoubleValues;

        private ResourceTable()
        {
            Stream stream = ResourceStreams.Filter(Assembly.GetExecutingAssembly().GetManifestResourceStream(nameProvider()));
            ReadValues(stream);
        }

        private void ReadValues(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);

            // Each section's count is XORed with its own mask. The sections sit back to back in
            // the stream, so they must be read in this order. Each array is filled from its last
            // index down: with a count of 3, the reads go to indexes 2, 1, then 0.
            int count = reader.ReadInt32() ^ 239609468;
            if (count > 0)
            {
                Int32Values = new int[count];
                while (--count >= 0)
                {
                    Int32Values[count] = reader.ReadInt32() ^ 1666245917;
                }
            }

            count = reader.ReadInt32() ^ 783802282;
            if (count > 0)
            {
                Int64Values = new long[count];
                while (--count >= 0)
                {
                    Int64Values[count] = reader.ReadInt64() ^ 1089766503L;
                }
            }

            count = reader.ReadInt32() ^ 634875228;
            if (count > 0)
            {
                SingleValues = new float[count];
                while (--count >= 0)
                {
                    // Float and double values are read raw, with no mask, unlike the int and long
                    // sections.
                    SingleValues[count] = reader.ReadSingle();
                }
            }

            count = reader.ReadInt32() ^ 1642305359;
            if (count > 0)
            {
                DoubleValues = new double[count];
                while (--count >= 0)
                {
                    DoubleValues[count] = reader.ReadDouble();
                }
            }
        }

        internal static Array ReadArray(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            // Header layout is a masked Int32 length, a length-prefixed type name, then a one-byte
            // element code.
            int length = reader.ReadInt32() ^ 639935323;
            string typeName = reader.ReadString();
            byte elementType = reader.ReadByte();

            // Codes 1 and 2 return byte[] or char[] at once, and the type name is read but not
            // resolved.
            if (elementType == 1)
            {
                byte[] bytes = new byte[length];
                reader.Read(bytes, 0, length);
                return bytes;
            }

            if (elementType == 2)
            {
                // ReadChars decodes with the reader's UTF-8 encoding, so length counts characters,
                // not bytes.
                return reader.ReadChars(length);
            }

            // With throwOnError true, an unresolvable type name throws. The element code alone
            // decides how values are read, so it must match this element type or SetValue throws.
            Array array = Array.CreateInstance(Type.GetType(typeName, true), length);
            ReadElements(elementType, array, length, reader);
            return array;
        }

        private static void ReadElements(byte elementType, Array array, int length, BinaryReader reader)
        {
            // Elements are read in ascending index order, unlike the table sections.
            for (int i = 0; i < length; i++)
            {
                object value;
                switch (elementType)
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
                    default:
                        // Codes outside 3 to 13 throw here, after any earlier elements are already
                        // set.
                        throw new InvalidOperationException();
                }
                array.SetValue(value, i);
            }
        }
    }

    /// <summary>
    /// Signature of GetManifestResourceName, used for the table's nameProvider field.
    /// </summary>
    private delegate string NameProvider();
}
