/*
 * Debug button that moves the stored daily-login claim time to a day before boot and reopens
 * today's bonus through DailyLoginBonusManager.
 */
using SonicDash.FTUE;
using SonicDash.Player;
using SonicDash.UI;
using UnityEngine;
using UnityEngine.UI;

public class DebugDailyLoginHandler : MonoBehaviour
{
	[SerializeField]
	private Button m_fakeLoginYesterday;

	private void Awake()
	{
		m_fakeLoginYesterday.onClick.AddListener(OnFakeLoginYesterdayClicked);
	}

	private void OnFakeLoginYesterdayClicked()
	{
		MonoSingleton<DailyLoginBonusManager>.Instance.Debug_FakeLoginYesterday();
	}
}
