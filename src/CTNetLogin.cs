/*
 * Logs the player in through a two-step exchange run as one coroutine. A GET to First.hl with the
 * version and device id returns a FirstResponse. Its hshake value is transformed with a random
 * salt and a check digit and written into the login request. That request is then posted as JSON
 * to Login.hl, and on success the authentication token and player id are stored on CTNet for later
 * calls. Each exit path calls the callback once, and only success passes the LoginResponse.
 */
using System.Collections;
using System.Text;
using System.Collections.Generic;

class CTNetLogin {
	public delegate void LoginCallback(int status, object value);

	public CTNetLogin() {
	}


	/// <summary>
	/// Returns a check digit: the last decimal digit of input is dropped, the remaining digits are
	/// summed, and the sum is taken mod 10. Example: 12345 becomes 1234, its digits sum to 10, and
	/// the result is 0. Because C# keeps the sign on %, a negative input gives a result of zero or
	/// below.
	/// </summary>
	private static long calculateCheck(long input) {
		input/= 10;
		long checkSum = 0;
		int numPlaces = 0;
		while(input!= 0) {
			long checkDigit = input % 10;
			checkSum += checkDigit;
			numPlaces++;
			input/= 10;
		}
		long check = checkSum % 10;
		return check;
	}

	
	/// <summary>
	/// No token check is made; a successful login is what sets CTNet.AuthenticationToken.
	/// </summary>
	public static IEnumerator send(CTNetTypes.LoginRequest loginRequest, LoginCallback callback) {
		long hshake = 0;
		StringBuilder sbf = new StringBuilder();
		sbf.Append(CTNet.BaseURL);
		sbf.Append("First.hl?version=");
		sbf.Append(loginRequest.Version.ToString());
		sbf.Append("&deviceId=");
		sbf.Append(loginRequest.DeviceId);
		CTNet.LogJSON("CTNetLogin : request : first", sbf.ToString());
		// The first request is built directly on HLNetHTTPRequest, not through
		// CTNet.CreateGetRequest.
		HLNetHTTPRequest request = HLNetHTTPRequest.CreateGetRequest(sbf.ToString(), null);
		yield return request.Wait();
		if(request.exception != null) {
			CTNet.LogJSON("CTNetLogin : Exception", request.exception.Message);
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
		CTNet.LogJSON("CTNetLogin : response : first", request.response.Text);
		{
			// This reply is parsed from the raw response bytes without HLNetCrypto.Decode, unlike
			// the login reply below.
			HLNetObjectMap serializedObject = HLNetJSONSerializer.Decode<HLNetObjectMap>(request.response.Bytes);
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
					CTNetTypes.FirstResponse firstResponse = CTNetTypes.FirstResponse.fromObject(serializedObject);
					if(firstResponse == null) {
						status = CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_RESPONSE_SERIALIZE_ERROR;
						callback(status, null);
						yield break;
					}
					hshake = firstResponse.Hshake;
			} else {
				callback(status, null);
				yield break;
			}
		}

		// Transforms the handshake in steps: integer-divide by 13, XOR with a salt from 1 to 4095
		// (Range's int upper bound is exclusive), then replace the last decimal digit with
		// calculateCheck of the value. Example with hshake 1300 and salt 5: 1300/13 = 100, 100^5 =
		// 97, the check of 97 is 9, and 97 becomes 9*10+9 = 99.
		long val = hshake;
		val /= 13;
		int salt = UnityEngine.Random.Range(1, 4096);
		val ^= salt;
		// calculateCheck also skips the last digit, so the check covers exactly the digits kept on
		// the next two lines.
		long chk = calculateCheck(val);
		val /= 10;
		val = val * 10 + chk;
		hshake = val;
		loginRequest.Hshake = hshake;
		StringBuilder sb = new StringBuilder();
		sb.Append(CTNet.BaseURL);
		sb.Append("Login.hl");
		HLNetObjectMap loginRequestObject = loginRequest.toObject();
		if(loginRequestObject == null) {
			callback(CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_REQUEST_SERIALIZE_ERROR, null);
			yield break;
		}
		
		string jsonString = HLNetJSONSerializer.Encode(loginRequestObject);
		if(jsonString == null) {
			callback(CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_REQUEST_SERIALIZE_ERROR, null);
			yield break;
		}
		
		CTNet.LogJSON("CTNetLogin : request:", jsonString);
		HLNetHTTPRequest loginRequestPost = CTNet.CreatePostRequest(sb.ToString(), jsonString, false);
		// Only this post sets a timeout, 5.0 seconds; the other requests keep the request's
		// default.
		loginRequestPost.timeout = 5.0f;
		yield return loginRequestPost.Wait();
		if(loginRequestPost.exception != null) {
			CTNet.LogJSON("CTNetLogin : Exception", loginRequestPost.exception.Message);
			callback(CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_EXCEPTION, null);
			yield break;
		}
		if(loginRequestPost.response == null) {
			callback(CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_NO_RESPONSE, null);
			yield break;
		}
		if(loginRequestPost.response.status != CTNetStatusCode.HTTP_OK) {
			callback(CTNet.NETWORK_EXCEPTION + loginRequestPost.response.status, null);
			yield break;
		}
		string responseText = HLNetCrypto.Decode(loginRequestPost.response);
		CTNet.LogJSON("CTNetLogin : response", responseText);
		HLNetObjectMap loginResponseObject = HLNetJSONSerializer.Decode<HLNetObjectMap>(responseText);
		if(loginResponseObject == null) {
			callback(CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_RESPONSE_PARSE_ERROR, null);
			yield break;
		}
		{
			int status;
			if(!loginResponseObject.deserialize("status", out status, false)) {
				callback(CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_NO_STATUS, null);
				yield break;
			}
			if(status == CTNet.STATUS_SUCCESS) {
					CTNetTypes.LoginResponse loginResponse = CTNetTypes.LoginResponse.fromObject(loginResponseObject);
					if(loginResponse == null) {
						status = CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_RESPONSE_SERIALIZE_ERROR;
					} else {
						// The token and the local player id are both replaced, and only when the
						// reply maps cleanly.
						CTNet.AuthenticationToken = loginResponse.AuthenticationToken;
						CTNet.LocalPlayerId = loginResponse.PlayerId;
					}
				callback(status, loginResponse);
				yield break;
			}
			callback(status, null);
		}
	}
}
