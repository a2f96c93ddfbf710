/*
 * Generic helpers over enum types: stepping a value with wrap-around, parsing names, and listing
 * names or values.
 */
using System;

namespace SonicDash.Utils
{
	public class EnumUtilities
	{
		public static T AdjustValue<T>(T initialValue, int adjustBy) where T : struct, IConvertible
		{
			int length = Enum.GetNames(typeof(T)).Length;
			// The underlying value is used as an index from 0 to count-1. C# % keeps the
			// dividend's sign, so negatives are shifted up: with count 5, value 0 and step -1, the
			// result is -1 and then 4.
			int index = (int)(object)initialValue;
			index = (index + adjustBy) % length;
			if (index < 0)
			{
				index += length;
			}
			return (T)(object)index;
		}

		public static void AdjustValue<T>(ref T enumValue, int adjustBy) where T : struct, IConvertible
		{
			enumValue = AdjustValue(enumValue, adjustBy);
		}

		public static T Parse<T>(string enumName)
		{
			return (T)Enum.Parse(typeof(T), enumName);
		}

		public static T SafeParse<T>(string enumName)
		{
			try
			{
				return (T)Enum.Parse(typeof(T), enumName);
			}
			catch
			{
				// Any parse failure returns the value 0 of T.
				return (T)(object)0;
			}
		}

		public static int GetCount<T>()
		{
			return Enum.GetNames(typeof(T)).Length;
		}

		public static string[] GetNames<T>()
		{
			return Enum.GetNames(typeof(T));
		}

		public static T[] GetValues<T>()
		{
			return Enum.GetValues(typeof(T)) as T[];
		}

		public static T[] ToArray<T>()
		{
			return Enum.GetValues(typeof(T)) as T[];
		}
	}
}
