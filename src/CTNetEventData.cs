/*
 * Coroutine that posts a request holding an int array of events as JSON to BaseURL plus
 * "EventData.hl" and hands the parsed EventDataResponse to a callback. It needs an authentication
 * token in CTNet, and it logs and records the request JSON before sending. It decrypts the reply
 * through HLNetCrypto.Decode. It calls the callback once on every path: a fixed failure code with
 * null, or the server status, with the typed response only when that status is STATUS_SUCCESS.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using CTNetTypes;

internal class CTNetEventData
{
    public delegate void EventDataCallback(int status, object value);

    public CTNetEventData()
    {
    }

    public static IEnumerator send(EventDataRequest eventDataRequest, EventDataCallback callback)
    {
        if (CTNet.AuthenticationToken == null)
		{
			callback(0x10000008, null);
			yield break;
		}

		StringBuilder sb = new StringBuilder();
		sb.Append(CTNet.BaseURL);
        sb.Append("EventData.hl");

        HLNetObjectMap eventDataRequestObject = eventDataRequest.toObject();

		if (eventDataRequestObject == null)
		{
			callback(0x10000006, null);
			yield break;
		}

		string jsonString = HLNetJSONSerializer.Encode(eventDataRequestObject);
		if (jsonString == null)
		{
			callback(0x10000006, null);
			yield break;
		}
		
		CTNet.LogJSON("CTNetEventData : request", jsonString);
        CTNet.RecordJSON("EventData", jsonString);

        HLNetHTTPRequest request = CTNet.CreatePostRequest(sb.ToString(), jsonString, true);

		yield return request.Wait();

		if (request.exception != null)
		{
			CTNet.LogJSON("CTNetEventData : Exception", request.exception.Message);
			callback(0x10000001, null);
			yield break;
		}

		// check response
		if (request.response == null)
		{
			callback(0x10000002, null);
			yield break;
		}

		if (request.response.status != CTNetStatusCode.HTTP_OK)
		{
			callback(0x20000000 + request.response.status, null);
			yield break;
		}
		
		// decode response
        string responseText = HLNetCrypto.Decode(request.response);
		CTNet.LogJSON("CTNetEventData : response", responseText);
		
		HLNetObjectMap serializedObject = HLNetJSONSerializer.Decode<HLNetObjectMap>(responseText);
		if (serializedObject == null)
		{
			callback(0x10000003, null);
			yield break;
		}
		int status;
		// The status is read from the raw map before typed parsing, so a non-success server status
		// is passed through even when the rest of the body would not parse as an
		// EventDataResponse.
		if (!serializedObject.deserialize("status", out status, false))
		{
			callback(0x10000004, null);
			yield break;
		}

		if (status == CTNet.STATUS_SUCCESS)
		{
			// return typed response
			EventDataResponse postResponse = EventDataResponse.fromObject(serializedObject);
			if (postResponse == null)
				status = 0x10000007;
			
			callback(status, postResponse);
		}
		else
		{
			callback(status, null);
		}
    }
}
