using System;
using System.Reflection;
using System.Runtime.InteropServices;

#pragma warning disable

internal partial class IntegrityChecker
{
    /// <summary>
    /// Computes a checksum over selected sections of the loaded module image
    /// and ends the process when it does not match the stored value.
    /// </summary>
    internal static unsafe void VerifyChecksum()
    {
        Module module = typeof(IntegrityChecker).Module;
        byte* imageBase = (byte*)(void*)Marshal.GetHINSTANCE(module);
        if ((nint)imageBase == -1)
        {
            return;
        }

        string fullyQualifiedName = module.FullyQualifiedName;
        bool loadedFromBytes = fullyQualifiedName.Length > 0 && fullyQualifiedName[0] == '<';

        byte* ntHeaders = imageBase + *(uint*)(imageBase + 60);
        ushort sectionCount = *(ushort*)(ntHeaders + 6);
        ushort optionalHeaderSize = *(ushort*)(ntHeaders + 20);
        uint* section = (uint*)(ntHeaders + 24 + optionalHeaderSize);

        uint h0 = 712388558u;
        uint h1 = 2027603656u;
        uint h2 = 1660628923u;
        uint h3 = 1805386778u;
        uint expected = 0u;

        for (int i = 0; i < sectionCount; i++)
        {
            uint nameKey = section[0] * section[1];
            section += 2;
            if (nameKey == 2381882584u || nameKey == 1118119882u)
            {
                uint wordCount = section[0] >> 2;
                uint offset = loadedFromBytes ? section[3] : section[1];
                uint* data = (uint*)(imageBase + offset);
                if (nameKey == 2381882584u)
                {
                    data += 2;
                    wordCount -= 2u;
                    wordCount -= 27u;
                }
                for (uint j = 0u; j < wordCount; j++)
                {
                    uint next = (h0 ^ *data++) + (h1 + h2) + h3;
                    h0 = h1;
                    h1 = h2;
                    h2 = h3;
                    h3 = next;
                }
                if (nameKey == 2381882584u)
                {
                    for (uint j = 0u; j < 27u; j++)
                    {
                        expected = *data++;
                    }
                }
            }
            section += 8;
        }

        if (expected != h3)
        {
            FailFast();
        }
    }

    /// <summary>
    /// This method ends the process immediately through Environment.FailFast.
    /// </summary>
    internal static void FailFast()
    {
        Environment.FailFast(null);
    }
}
