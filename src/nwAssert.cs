/*
 * Assertions whose calls are compiled only when UNITY_EDITOR is defined, so elsewhere the calls
 * and their arguments vanish. A failed check goes first to one optional registered delegate, whose
 * return value decides whether it is logged and execution paused.
 */
using UnityEngine;

public class nwAssert
{
    #region Variables/Constants
    /// <summary>
    /// Passing Fail as the condition makes True always report.
    /// </summary>
    public const bool Fail = false;
    private const string AssertConditional = "UNITY_EDITOR";

    /// <summary>
    /// One static handler for every caller; setting it replaces the last, and null restores plain
    /// logging.
    /// </summary>
    private static OnConditionFailed s_onConditionFailed = null;
    #endregion

    #region Delegates
    public delegate bool OnConditionFailed(string failureMessage, UnityEngine.Object owner);
    #endregion

    #region Assert methods
    [System.Diagnostics.Conditional(AssertConditional)]
    public static void True(bool conditionalTest, string failureMessage)
    {
        True(conditionalTest, failureMessage, null);
    }

    [System.Diagnostics.Conditional(AssertConditional)]
    public static void True(bool conditionalTest, string failureMessage, UnityEngine.Object owner)
    {
        if (conditionalTest)
        {
            return;
        }

        // Give the registered delegate a chance to handle the failure
        bool logFailure = true;
        if (s_onConditionFailed != null)
        {
            // Returning false suppresses both the log and the break.
            logFailure = s_onConditionFailed(failureMessage, owner);
        }

        if (logFailure)
        {
            Debug.LogException(new UnityException(failureMessage), owner);

            if (!Application.isEditor)
            {
                Debug.DebugBreak();
            }
            else
            {
                Debug.Break();
            }
        }
    }

    [System.Diagnostics.Conditional(AssertConditional)]
    public static void SetConditionalDelegate(OnConditionFailed conditionalDelegate)
    {
        s_onConditionFailed = conditionalDelegate;
    }
    #endregion
}
