/*
 * Holds client networking state and request helpers: server status codes, client error codes
 * offset into their own range, the authentication token, the local player id and a JSON debug log.
 * CreatePostRequest encodes the body and adds auth and length headers before handing it to
 * HLNetHTTPRequest, while CreateGetRequest only adds auth. In Distribution builds the log helpers
 * return at once, and otherwise they swallow I/O errors. InitLogJSON truncates the log and creates
 * the json folder that RecordJSON writes into.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

internal class CTNet
{
	/// <summary>
	/// Status values returned by the server, starting at zero for OK.
	/// </summary>
	public class Status
	{
		private const int first = 0;

		public const int OK = 0;

		public const int BadHandshake = 1;

		public const int NotEnoughCurrency = 2;

		public const int UnsupportedVersion = 3;

		public const int PlayerStateConflict = 4;

		public const int NotFound = 5;

		public const int ClaimedByMe = 6;

		public const int ClaimedByOther = 7;
	}

	public const int Version = 16;

	// Client failures and HTTP failures sit in their own ranges, above the server's own statuses.
	public const int STATUS_SUCCESS = Status.OK;
	/// <summary>
	/// Each CTE_ code below is this base plus a CTNetConstants client code.
	/// </summary>
	public const int CLIENT_EXCEPTION = 0x10000000;
	public const int NETWORK_EXCEPTION = 0x20000000;
	public const int CTE_EXCEPTION = CLIENT_EXCEPTION + CTNetConstants.CLIENT_EXCEPTION;
	public const int CTE_NO_RESPONSE = CLIENT_EXCEPTION + CTNetConstants.CLIENT_NO_RESPONSE;
	public const int CTE_FAILED_TO_DESERIALIZE_RESPONSE_JSON = CLIENT_EXCEPTION + CTNetConstants.CLIENT_RESPONSE_PARSE_ERROR;
	public const int CTE_FAILED_TO_FIND_STATUS_CODE = CLIENT_EXCEPTION + CTNetConstants.CLIENT_NO_STATUS;
	public const int CTE_FAILED_TO_CONVERT_REQUEST_OBJECT = CLIENT_EXCEPTION + CTNetConstants.CLIENT_REQUEST_SERIALIZE_ERROR;
	public const int CTE_FAILED_TO_CONVERT_RESPONSE_OBJECT = CLIENT_EXCEPTION + CTNetConstants.CLIENT_RESPONSE_SERIALIZE_ERROR;
	public const int CTE_APP_NOT_AUTHENTICATED = CLIENT_EXCEPTION + CTNetConstants.CLIENT_NO_AUTHENTICATION_TOKEN;

	private static string m_authenticationToken;

	private static long m_localPlayerId = -1L;

	private static bool m_useClientCompression = true;

	private static string m_dumpFile = "/ctnet_log.txt";

	public static string BaseURL
	{
		get
		{
			return ServerURLs.MainServer;
		}
	}

	public static string AuthenticationToken
	{
		get
		{
			return m_authenticationToken;
		}
		set
		{
			m_authenticationToken = value;
		}
	}

	public static long LocalPlayerId
	{
		get
		{
			return m_localPlayerId;
		}
		set
		{
			m_localPlayerId = value;
		}
	}

	public static bool IsLoggedIn
	{
		get
		{
			// Logged in means a token has been set; the check is only against null.
			return m_authenticationToken != null;
		}
	}

	public static bool UseClientCompression
	{
		get
		{
			return m_useClientCompression;
		}
		set
		{
			m_useClientCompression = value;
		}
	}

	public static void InitLogJSON()
	{
		if (HLBuildConfiguration.Current == HLBuildConfiguration.Build.Distribution)
		{
			return;
		}
		try
		{
			string path = UnityEngine.Application.persistentDataPath + m_dumpFile;
			// append: false truncates the log, so each call starts a new one.
			using (StreamWriter streamWriter = new StreamWriter(path, append: false))
			{
				streamWriter.WriteLine("Log started at " + DateTime.Now.ToLongTimeString());
				streamWriter.WriteLine("BaseURL: " + ServerURLs.MainServer);
				streamWriter.Close();
			}
			string jsonFolder = UnityEngine.Application.persistentDataPath + "/json/";
			if (!Directory.Exists(jsonFolder))
			{
				Directory.CreateDirectory(jsonFolder);
			}
		}
		catch (Exception)
		{
		}
	}

	public static void LogJSON(string Op, string jsonText)
	{
		if (HLBuildConfiguration.Current == HLBuildConfiguration.Build.Distribution)
		{
			return;
		}
		try
		{
			string path = UnityEngine.Application.persistentDataPath + m_dumpFile;
			using (StreamWriter streamWriter = new StreamWriter(path, append: true))
			{
				string header = $"[{Op}] ";
				// The header replaces the start of the ruler so every separator line has the same
				// width. For example, Op "Save" gives "[Save] " (7 characters) followed by the
				// ruler minus its first 7 characters. A header longer than the ruler throws inside
				// the try, and the entry is dropped.
				streamWriter.WriteLine("\n" + header + "=========================================================================".Substring(header.Length));
				streamWriter.WriteLine(jsonText);
				streamWriter.Close();
			}
		}
		catch (Exception)
		{
		}
	}

	public static void RecordJSON(string requestName, string jsonText)
	{
		if (HLBuildConfiguration.Current == HLBuildConfiguration.Build.Distribution)
		{
			return;
		}
		try
		{
			// One file per request name, overwritten on each call. The folder comes from
			// InitLogJSON; without it, the write fails silently.
			string path = UnityEngine.Application.persistentDataPath + "/json/" + requestName + ".json";
			using (StreamWriter streamWriter = new StreamWriter(path, append: false))
			{
				streamWriter.WriteLine(jsonText);
				streamWriter.Close();
			}
		}
		catch (Exception)
		{
		}
	}

	public static string GetLogFileAsWholeString()
	{
		if (HLBuildConfiguration.Current == HLBuildConfiguration.Build.Distribution)
		{
			return "Use BUILD_DEVELOPMENT";
		}
		string path = UnityEngine.Application.persistentDataPath + m_dumpFile;
		// This read has no try, so an exception from opening the log file reaches the caller.
		using (TextReader textReader = File.OpenText(path))
		{
			return textReader.ReadToEnd();
		}
	}

	public static HLNetHTTPRequest CreatePostRequest(string url, string jsonString, bool authHeader)
	{
		bool isCompressed = false;
		// Captured here because Encode replaces jsonString on the next line.
		int length = jsonString.Length;
		jsonString = HLNetCrypto.Encode(jsonString, out isCompressed);
		Dictionary<string, string> headers = new Dictionary<string, string>();
		if (authHeader)
		{
			headers["HL-Auth"] = AuthenticationToken;
		}
		// HL-Ctrl carries the length from before encoding and is sent only when Encode sets
		// isCompressed.
		if (isCompressed)
		{
			headers["HL-Ctrl"] = length.ToString();
		}
		return HLNetHTTPRequest.CreatePostRequest(url, jsonString, headers);
	}

	public static HLNetHTTPRequest CreateGetRequest(string url)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		// GET requests always carry HL-Auth, whatever the login state.
		headers["HL-Auth"] = AuthenticationToken;
		return HLNetHTTPRequest.CreateGetRequest(url, headers);
	}
}
