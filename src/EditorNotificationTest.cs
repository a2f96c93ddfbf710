
/*
 * Declares an empty singleton component with no members of its own.
 */
using UnityEngine;

using Lorsalio.Localisation;

public class EditorNotificationTest : MonoSingleton<EditorNotificationTest>
{
}
