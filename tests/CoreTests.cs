/*
 * Checks that the CRC self-test component logs no line starting "Fail:" during one engine step,
 * and that event dispatch calls listeners in priority order with the event's arguments while
 * skipping any listener that was unregistered. The listeners share one list, so the order of their
 * calls can be asserted.
 */
using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;

/// <summary>
/// The first commit's CRC check run as the game runs it, and the event dispatch every job rests on.
/// </summary>
public class CoreTests : GameTest
{
    /// <summary>
    /// Records each Scored call as name:points:reason in the list it shares with the other
    /// listeners.
    /// </summary>
    private class Listener
    {
        public readonly List<string> Calls;
        private readonly string m_name;

        public Listener(string name, List<string> calls)
        {
            m_name = name;
            Calls = calls;
        }

        /// <summary>
        /// Private, yet expected to be called: its name is Event_ plus the event name given to
        /// RegisterInterest, as with the other tests' listeners.
        /// </summary>
        private void Event_Scored(int points, string reason)
        {
            Calls.Add(m_name + ":" + points + ":" + reason);
        }
    }

    [Test]
    public void HLCRC32_Test_LogsNoFailure()
    {
        List<string> logged = new List<string>();
        LogCallback log = (message, stack, type) => logged.Add(message);
        Application.logMessageReceived += log;
        Create<HLCRC32_Test>();
        Engine.Step();
        // Removed right after the step, so later log output is not collected.
        Application.logMessageReceived -= log;
        Assert.That(logged.FindAll(m => m.StartsWith("Fail:")), Is.Empty);
    }

    [Test]
    public void GenerateEvent_CallsHigherPriorityFirst_WithItsArguments_AndNotTheUnregistered()
    {
        List<string> calls = new List<string>();
        Listener low = new Listener("low", calls);
        Listener high = new Listener("high", calls);
        Listener normal = new Listener("normal", calls);
        Listener gone = new Listener("gone", calls);
        HLEventDispatch.RegisterInterest("Scored", low, HLEventDispatch.Priority.Low);
        HLEventDispatch.RegisterInterest("Scored", normal);
        // Registered after normal yet expected first, because Highest outranks the default
        // priority that normal and gone get, while Low comes last.
        HLEventDispatch.RegisterInterest("Scored", high, HLEventDispatch.Priority.Highest);
        HLEventDispatch.RegisterInterest("Scored", gone);
        HLEventDispatch.UnregisterInterest("Scored", gone);

        HLEventDispatch.GenerateEvent("Scored", 5, "ring");

        Assert.That(calls, Is.EqualTo(new[] { "high:5:ring", "normal:5:ring", "low:5:ring" }));
    }

    // An A/B test file made with EncryptABTest parses back to its entries.
    [Test]
    public void ABTestFile_ParsesBackWhatWasEncrypted()
    {
        ABTesting.ABObject[] entries = ABFileParser.ParseABTestFile(ABFileParser.EncryptABTest("<abtest><Ticket cost=\"2\" /></abtest>"));

        Assert.That(entries[0].Name, Is.EqualTo("Ticket"));
        Assert.That(entries[0].Attributes["cost"], Is.EqualTo("2"));
    }
}
