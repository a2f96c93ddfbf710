using System.Text;

/// <summary>
/// CRC-32 (polynomial 0xEDB88320, initial value 0xFFFFFFFF) without the final XOR. The game's
/// string identifiers (LanguageStringIdentifier, the page identifiers) are made with it.
/// </summary>
public static class HLCRC32
{
    public enum Case
    {
        AsIs,
        Upper,
        Lower
    }

    private static readonly uint[] s_table = BuildTable();

    private static uint[] BuildTable()
    {
        uint[] table = new uint[256];
        for (uint i = 0; i < 256; ++i)
        {
            uint c = i;
            for (int k = 0; k < 8; ++k)
            {
                c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            }
            table[i] = c;
        }
        return table;
    }

    public static uint Generate(byte[] data)
    {
        if (data == null)
        {
            return 0;
        }
        uint crc = 0xFFFFFFFFu;
        foreach (byte b in data)
        {
            crc = s_table[(crc ^ b) & 0xFF] ^ (crc >> 8);
        }
        return crc;
    }

    public static uint Generate(string text, Case textCase)
    {
        if (text == null)
        {
            return 0;
        }
        string cased = textCase == Case.Upper ? text.ToUpperInvariant() : textCase == Case.Lower ? text.ToLowerInvariant() : text;
        return Generate(Encoding.UTF8.GetBytes(cased));
    }

    /// <summary>
    /// A page identifier's number: the CRC of the upper-case name (GuiList.IdentifierToCRC).
    /// </summary>
    public static int GenerateInt(string text)
    {
        return GenerateInt(text, Case.Upper);
    }

    /// <summary>
    /// A string identifier's number is the CRC of the name as it is (LanguageStringIdentifier).
    /// </summary>
    public static int GenerateInt(string text, Case textCase)
    {
        return unchecked((int)Generate(text, textCase));
    }
}
