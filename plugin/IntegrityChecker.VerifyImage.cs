using System;
using System.Reflection;
using System.Runtime.InteropServices;

internal partial class IntegrityChecker
{
	internal static unsafe void VerifyImage()
	{
		Module module = typeof(IntegrityChecker).Module;
		byte* image = (byte*)Marshal.GetHINSTANCE(module).ToPointer();
		if ((nint)image == -1)
		{
			return;
		}
		string fullName = module.FullyQualifiedName;
		bool loadedFromBytes = fullName.Length > 0 && fullName[0] == '<';
		byte* ntHeaders = image + *(uint*)(image + 60);
		ushort sectionCount = *(ushort*)(ntHeaders + 6);
		ushort optionalHeaderSize = *(ushort*)(ntHeaders + 20);
		uint* section = (uint*)(ntHeaders + 24 + optionalHeaderSize);
		uint hash0 = 867275131u;
		uint hash1 = 617939914u;
		uint hash2 = 776768189u;
		uint hash3 = 1820896740u;
		uint expected = 0u;
		for (int i = 0; i < sectionCount; i++)
		{
			uint nameLow = *section++;
			uint nameKey = nameLow * *section++;
			if (nameKey == 2381882584u || nameKey == 1118119882u)
			{
				uint wordCount = *section >> 2;
				uint offset = loadedFromBytes ? section[3] : section[1];
				uint* data = (uint*)(image + offset);
				if (nameKey == 2381882584u)
				{
					data += 2;
					wordCount -= 2u;
					wordCount -= 27u;
				}
				for (uint w = 0u; w < wordCount; w++)
				{
					uint next = (hash0 ^ *data++) + (hash1 + hash2) + hash3;
					hash0 = hash1;
					hash1 = hash2;
					hash2 = hash3;
					hash3 = next;
				}
				if (nameKey == 2381882584u)
				{
					for (uint w = 0u; w < 27u; w++)
					{
						expected = *data++;
					}
				}
			}
			section += 8;
		}
		if (expected != hash3)
		{
			FailProcess();
		}
	}

	internal static void FailProcess()
	{
		Environment.FailFast(null);
	}
}
