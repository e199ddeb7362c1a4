/*
 * Maps integer ids to strings held in an embedded resource. The StringStore singleton opens the
 * resource named by XorChars(0) through ResourceStreams.Filter and reads length-prefixed strings
 * until the end of the stream. Each string is keyed by a value derived from its start offset.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class ResourceStrings
{
	public static string LookupString(int id)
	{
		return StringStore.Instance.GetEntry(id);
	}

	public static string XorChars(int key)
	{
		char[] array = ".0:\u001F+".ToCharArray();
		int num = array.Length;
		while (--num >= 0)
		{
			// Every character is XORed with 105 and with key; with key 0 only the 105 mask
			// applies.
			array[num] = (char)(array[num] ^ 105 ^ key);
		}
		return new string(array);
	}

	private sealed class StringStore
	{
		private static readonly StringGetter resourceNameGetter;

		public static readonly StringStore Instance;

		private Dictionary<int, string> entries;

		static StringStore()
		{
			resourceNameGetter = new StringGetter(XorChars);
			Instance = new StringStore();
		}

		private StringStore()
		{
			Stream stream = ResourceStreams.Filter(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNameGetter(0)));
			BinaryReader reader = new BinaryReader(stream);
			entries = new Dictionary<int, string>();
			long length = stream.Length;
			while (stream.Position < length)
			{
				// Position is read before ReadString advances it, so the key is the string's start
				// offset plus 64, XORed with 4870. A string at offset 0 gets key 64 ^ 4870 = 4934.
				entries.Add(((int)stream.Position + 64) ^ 4870, reader.ReadString());
			}
		}

		public string GetEntry(int id)
		{
			// An id that matches no stored offset throws KeyNotFoundException.
			return entries[id];
		}
	}

	private delegate string StringGetter(int key);
}
