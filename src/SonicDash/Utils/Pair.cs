/*
 * Mutable holder of two values; the track generator's coroutines write their results into one.
 */
namespace SonicDash.Utils
{	
	public class Pair<T,U> 
	{
		public Pair() 
		{
		}
		
		public Pair(T first, U second) 
		{
			First = first;
			Second = second;
		}
		
		public T First { get; set; }
		public U Second { get; set; }
	}
}
