using System;

/// <summary>
/// A set of 32 bit flags. isSet/set take a mask; isIndexSet/setIndex take a bit position, as used
/// with non-flags enums whose values are indices (BitMaskNonFlagsAttribute).
/// </summary>
[Serializable]
public struct BitFlags32
{
    public int m_value;

    public static explicit operator BitFlags32(int value)
    {
        return new BitFlags32 { m_value = value };
    }

    public static explicit operator int(BitFlags32 flags)
    {
        return flags.m_value;
    }

    public static BitFlags32 AllSelectedNonFlags<T>() where T : struct
    {
        BitFlags32 flags = new BitFlags32();
        foreach (object value in Enum.GetValues(typeof(T)))
        {
            int index = Convert.ToInt32(value);
            if (index >= 0 && index < 32)
            {
                flags.setIndex(index, true);
            }
        }
        return flags;
    }

    public bool isSet(int mask)
    {
        return (m_value & mask) == mask;
    }

    public void set(int mask, bool value)
    {
        m_value = value ? (m_value | mask) : (m_value & ~mask);
    }

    public bool isIndexSet(int index)
    {
        return isSet(1 << index);
    }

    public void setIndex(int index, bool value)
    {
        set(1 << index, value);
    }

    public void clear()
    {
        m_value = 0;
    }

    public int numberOfSetBits()
    {
        int count = 0;
        for (uint v = (uint)m_value; v != 0; v &= v - 1)
        {
            count++;
        }
        return count;
    }

    /// <summary>
    /// The mask of the first n set bits (lowest bit first): 0 for n = 0, every set bit once n
    /// reaches their number.
    /// </summary>
    public int getMaskFromNthSetBit(int n)
    {
        int mask = 0;
        for (int bit = 0; bit < 32 && n > 0; ++bit)
        {
            if ((m_value & (1 << bit)) != 0)
            {
                mask |= 1 << bit;
                n--;
            }
        }
        return mask;
    }
}
