/*
 * Sends a keep-alive as a coroutine and refreshes the stored authentication token from the reply.
 * The request is turned into a map and then into JSON, logged and recorded, and posted to
 * KeepAlive.hl. The reply is decoded, parsed and its status read. Each exit path calls the
 * callback once: with the KeepAliveResponse on success, otherwise with null and a code built on
 * CLIENT_EXCEPTION or NETWORK_EXCEPTION.
 */
using System.Collections;
using System.Text;
using System.Collections.Generic;

class CTNetKeepAlive {
	public delegate void KeepAliveCallback(int status, object value);


	public CTNetKeepAlive() {
	}


	public static IEnumerator send(CTNetTypes.KeepAliveRequest keepAliveRequest, KeepAliveCallback callback) {
		if(CTNet.AuthenticationToken == null) {
			callback(CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_NO_AUTHENTICATION_TOKEN, null);
			yield break;
		}
		StringBuilder sb = new StringBuilder();
		sb.Append(CTNet.BaseURL);
		sb.Append("KeepAlive.hl");
		// toObject returns null when any field fails to serialize; that case and a null from
		// Encode both map to the same request-serialize error.
		HLNetObjectMap keepAliveRequestObject = keepAliveRequest.toObject();
		if(keepAliveRequestObject == null) {
			callback(CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_REQUEST_SERIALIZE_ERROR, null);
			yield break;
		}
		string jsonString = HLNetJSONSerializer.Encode(keepAliveRequestObject);
		if(jsonString == null) {
			callback(CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_REQUEST_SERIALIZE_ERROR, null);
			yield break;
		}
		CTNet.LogJSON("CTNetKeepAlive : request", jsonString);
		CTNet.RecordJSON("KeepAlive", jsonString);
		// The third argument is true here, while the login post passes false.
		HLNetHTTPRequest request = CTNet.CreatePostRequest(sb.ToString(), jsonString, true);
		yield return request.Wait();
		if(request.exception != null) {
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
		CTNet.LogJSON("CTNetKeepAlive : response", responseText);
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
		if(status == CTNet.STATUS_SUCCESS) {
				CTNetTypes.KeepAliveResponse keepAliveResponse = CTNetTypes.KeepAliveResponse.fromObject(serializedObject);
				if(keepAliveResponse == null) {
					status = CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_RESPONSE_SERIALIZE_ERROR;
				} else {
					// The token from the reply replaces the stored one for all later calls. If the
					// reply carried a null token, the next send here or in CTNetGetMessages stops
					// at the missing-token check.
					CTNet.AuthenticationToken = keepAliveResponse.AuthenticationToken;
				}
			// When the reply fails to map, the stored token is left untouched and the callback
			// gets the serialize error with null.
			callback(status, keepAliveResponse);
			yield break;
		}
		callback(status, null);
	}
}
