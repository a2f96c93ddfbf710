/*
 * Posts a PostMessageRequest to the PostMessage.hl endpoint and hands the outcome to a callback.
 * The class derives from MonoBehaviour, but send is static and uses no instance state. The only
 * state it shares is CTNet.AuthenticationToken, which it requires on entry and replaces with the
 * token from a successful PostMessageResponse. Checks run in a fixed order and each one ends the
 * iteration with its own code, so the first failure wins.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using CTNetTypes;

public class CTNetPostMessage : MonoBehaviour
{
	public delegate void PostMessageCallback(int status, System.Object value);

	/// <summary>
	/// The callback is the only output. The enumerator itself yields just the request wait, so
	/// callers cannot read a result from it.
	/// </summary>
	public static IEnumerator send(PostMessageRequest postMessageRequest, PostMessageCallback callback)
	{
		if(CTNet.AuthenticationToken == null)
		{
			callback(CTNet.CTE_APP_NOT_AUTHENTICATED, null);
			yield break;
		}

		//The base URL
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		sb.Append(CTNet.BaseURL);
		sb.Append("PostMessage.hl");

		HLNetObjectMap postMessageRequestObject = postMessageRequest.toObject();
		if(postMessageRequestObject == null)
		{
			//Return a failure
			callback(CTNet.CTE_FAILED_TO_CONVERT_REQUEST_OBJECT, null);
			yield break;
		}

		//Serialize the object to a Json string.
		string jsonString = HLNetJSONSerializer.Encode(postMessageRequestObject);
		if(jsonString == null)
		{
			//Return a failure
			callback(CTNet.CTE_FAILED_TO_CONVERT_REQUEST_OBJECT, null);
			yield break;
		}
		CTNet.LogJSON("CTNetPostMessage : request", jsonString);

		HLNetHTTPRequest request = CTNet.CreatePostRequest(sb.ToString(), jsonString, true);
		// Execution suspends here until the POST finishes; the exception and the response are only
		// checked after it resumes.
		yield return request.Wait();

		//Check for exceptions
		if(request.exception != null)
		{
			CTNet.LogJSON("CTNetPostMessage : Exception", request.exception.Message);
			callback(CTNet.CTE_EXCEPTION, null);
			yield break;
		}

		//Check there is a response
		if(request.response == null)
		{
			callback(CTNet.CTE_NO_RESPONSE, null);
			yield break;
		}

		//Check the request status
		if(request.response.status != CTNetStatusCode.HTTP_OK)
		{
			//Return a failure
			callback(CTNetStatusCode.HTTP_PROTOCOL_ERROR_BASE + request.response.status, null);
			yield break;
		}

		//Decode the response
		string responseText = HLNetCrypto.Decode(request.response);
		CTNet.LogJSON("CTNetPostMessage : response", responseText);

		HLNetObjectMap serializedObject = HLNetJSONSerializer.Decode<HLNetObjectMap>(responseText);
		if(serializedObject == null)
		{
			callback(CTNet.CTE_FAILED_TO_DESERIALIZE_RESPONSE_JSON, null);
			yield break;
		}

		int status;
		if(!serializedObject.deserialize("status", out status, false))
		{
			callback(CTNet.CTE_FAILED_TO_FIND_STATUS_CODE, null);
			yield break;
		}

		//If it is OK, return the response to the callback and we are done.
		if(status == CTNetStatusCode.OK)
		{
			// fromObject is given the whole decoded map. A null result turns the OK into
			// CTE_FAILED_TO_CONVERT_RESPONSE_OBJECT and keeps the old token.
			PostMessageResponse postMessageResponse = PostMessageResponse.fromObject(serializedObject);
			if(postMessageResponse == null)
			{
				status = CTNet.CTE_FAILED_TO_CONVERT_RESPONSE_OBJECT;
			}
			else
			{
				CTNet.AuthenticationToken = postMessageResponse.AuthenticationToken;
			}
			callback(status, postMessageResponse);
			yield break;
		}
		else
		{
			callback(status, null);
		}
	}

}
