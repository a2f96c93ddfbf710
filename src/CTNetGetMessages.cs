/*
 * Fetches the player's messages as a coroutine. It checks that an authentication token is stored,
 * sends a GET to GetMessages.hl, then decodes and parses the reply and hands the result to the
 * callback. Every exit path calls the callback exactly once, with a status code and either a
 * GetMessagesResponse or null. Client-side failures are reported as CTNet.CLIENT_EXCEPTION plus a
 * CTNetConstants code, and non-OK HTTP replies as CTNet.NETWORK_EXCEPTION plus the HTTP status.
 */
using System.Collections;
using System.Text;
using System.Collections.Generic;

#pragma warning disable 618

class CTNetGetMessages {
	public delegate void GetMessagesCallback(int status, object value);

	public CTNetGetMessages() {
	}


	public static IEnumerator send(GetMessagesCallback callback) {
		// With no token, no request is made; CTNetLogin and CTNetKeepAlive are what store one in
		// CTNet.
		if(CTNet.AuthenticationToken == null) {
			callback(CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_NO_AUTHENTICATION_TOKEN, null);
			yield break;
		}
		StringBuilder sb = new StringBuilder();
		sb.Append(CTNet.BaseURL);
		sb.Append("GetMessages.hl");
		HLNetHTTPRequest request = CTNet.CreateGetRequest(sb.ToString());
		yield return request.Wait();
		if(request.exception != null) {
			CTNet.LogJSON("CTNetGetMessages : Exception", request.exception.Message);
			callback(CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_EXCEPTION, null);
			yield break;
		}
		if(request.response == null) {
			callback(CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_NO_RESPONSE, null);
			yield break;
		}
		if(request.response.status != CTNetStatusCode.HTTP_OK) {
			callback(CTNet.NETWORK_EXCEPTION + request.response.status, null);
			yield break;
		}
		
		string responseText = HLNetCrypto.Decode(request.response);
		CTNet.LogJSON("CTNetGetMessages : response", responseText);
		HLNetObjectMap serializedObject = HLNetJSONSerializer.Decode<HLNetObjectMap>(responseText);
		if(serializedObject == null) {
			callback(CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_RESPONSE_PARSE_ERROR, null);
			yield break;
		}
		int status;
		if(!serializedObject.deserialize("status", out status, false)) {
			callback(CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_NO_STATUS, null);
			yield break;
		}
		// A success status whose body fails to map to GetMessagesResponse becomes a client
		// serialize error, and the callback value is then null.
		if(status == CTNet.STATUS_SUCCESS) {
			CTNetTypes.GetMessagesResponse getMessagesResponse = CTNetTypes.GetMessagesResponse.fromObject(serializedObject);
			if(getMessagesResponse == null) {
				status = CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_RESPONSE_SERIALIZE_ERROR;
			}
			callback(status, getMessagesResponse);
			yield break;
		}
		// Any other server status is passed through unchanged, with a null value.
		callback(status, null);
	}
}
