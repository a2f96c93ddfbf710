using UnityEngine;
using NUnit.Framework;

/// <summary>
/// NUnit reuses one fixture instance for all its tests, so these fields are shared between them.
/// </summary>
[TestFixture]
public class ut_nwAssert_AssertsFire
{
    #region fields
    private const string ExpectedAssertMessage = "Expected Assert Message";
    private const int ExpectedTestValue = 1;

    private int m_assertCount = 0;
	private string	m_assertMessage = string.Empty;
	#endregion

	#region Tests
	[SetUp]
	public void SetUp()
	{
        // Resetting here lets every test start from zero failures and an empty message, whatever
        // the run order.
        m_assertCount = 0;
		m_assertMessage = string.Empty;
        nwAssert.SetConditionalDelegate(OnConditionalFailed);
    }

	[TearDown]
	public void TearDown()
	{
        nwAssert.SetConditionalDelegate(null);
	}

	[Test]
    public void AssertFiresWithoutOwner()
    {
        nwAssert.True(false, ExpectedAssertMessage, null);

        // m_assertMessage should have been updated with the expected assert message
        Assert.AreEqual(m_assertCount, 1);
        Assert.AreEqual(ut_nwAssert_AssertsFire.ExpectedAssertMessage, m_assertMessage);
    }

    [Test]
    public void AssertFiresWithOwner()
    {
        nwAssert.True(false, ExpectedAssertMessage, new GameObject("Owner"));

        // m_assertMessage should have been updated with the expected assert message
        Assert.AreEqual(m_assertCount, 1);
        Assert.AreEqual(ut_nwAssert_AssertsFire.ExpectedAssertMessage, m_assertMessage);
    }

    [Test]
    public void AssertPassesWithValidData()
    {
        nwAssert.True(true, ExpectedAssertMessage);

        // No asserts should have fired, so the message should have been left empty.
        Assert.AreEqual(m_assertCount, 0);
        Assert.AreEqual(string.Empty, m_assertMessage);
    }
    #endregion

    #region Handlers
    /// <summary>
    /// Counts every failure but keeps only the latest message.
    /// </summary>
    private bool OnConditionalFailed(string message, UnityEngine.Object owner)
    {
        m_assertCount++;
        m_assertMessage = message;

        // Don't log the assert, otherwise the test will fail
        return false;
    }
    #endregion
}
