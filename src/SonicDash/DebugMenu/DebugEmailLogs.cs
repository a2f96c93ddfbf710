/*
 * Debug button that opens a mailto link holding the player and device ids, the save file and the
 * network log, each escaped separately before being joined into the body.
 */
using AlleLor;
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.DebugMenu
{
	[RequireComponent(typeof(Button))]
	public class DebugEmailLogs : MonoBehaviour
	{
		public string m_emailAddress = "debuglogs@studio.example";

		protected void Awake()
		{
			GetComponent<Button>().onClick.AddListener(Click);
		}

		public void Click()
		{
			EmailLogs();
		}

		private string MyEscapeURL(string url)
		{
			return WWW.EscapeURL(url).Replace("+", "%20");
		}

		private void EmailLogs()
		{
			string subject = MyEscapeURL("SonicBoom IDs and Logs");
			string ids = MyEscapeURL(string.Format("Player ID: {0}\nDevice ID: {1}\n\n", ServerDispatch.SafeLocalPlayerID.ToString(), AlleLor.Utils.GetDeviceId()));
			string saveFile = MyEscapeURL("SAVE FILE: \n" + HLPropertyStore.GetSaveFileAsWholeString());
			string netLog = MyEscapeURL("\nCTNet LOG: \n" + CTNet.GetLogFileAsWholeString());
			Application.OpenURL("mailto:" + m_emailAddress + "?subject=" + subject + "&body=" + ids + saveFile + netLog);
		}
	}
}
