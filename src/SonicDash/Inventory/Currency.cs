/*
 * An empty singleton component with no members of its own.
 */
using SonicDash.UI;

namespace SonicDash.Inventory
{
	public class Currency : MonoSingleton<Currency>
	{
	}
}
