/*
 * Exposes a static Init method for the AlleLor namespace whose body performs no work.
 */
using UnityEngine;

namespace AlleLor
{
	public class Social {

		public static void Init() {
		}

	}
}
