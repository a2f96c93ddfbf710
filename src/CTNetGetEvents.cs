/*
 * Coroutine that fetches the event list with a GET to BaseURL plus "GetEvents.hl" and passes an
 * EventsFetchResponse to the callback. No request body is built, so, unlike the POST senders, it
 * has no encoding failure path. After the wait it runs the same exception, missing-response,
 * HTTP-status, decrypt and status checks.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using CTNetTypes;

internal class CTNetGetEvents
{
    public delegate void CTNetGetEventsCallback(int status, object value);
	
	
	public CTNetGetEvents()
	{
	}

    public static IEnumerator send(CTNetGetEventsCallback callback)
	{
        if (CTNet.AuthenticationToken == null)
		{
			callback(0x10000008, null);
			yield break;
		}

		StringBuilder sb = new StringBuilder();
		sb.Append(CTNet.BaseURL);
		sb.Append("GetEvents.hl");

        HLNetHTTPRequest request = CTNet.CreateGetRequest(sb.ToString());

		// The checks below only run after the caller's coroutine runner resumes this enumerator
		// once the request's wait has completed.
		yield return request.Wait();

		if (request.exception != null)
		{
			CTNet.LogJSON("CTNetGetEvents : Exception", request.exception.Message);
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
		CTNet.LogJSON("CTNetGetEvents : response", responseText);
		
		HLNetObjectMap serializedObject = HLNetJSONSerializer.Decode<HLNetObjectMap>(responseText);
		if (serializedObject == null)
		{
			callback(0x10000003, null);
			yield break;
		}
		int status;
		if (!serializedObject.deserialize("status", out status, false))
		{
			callback(0x10000004, null);
			yield break;
		}

		if (status == CTNet.STATUS_SUCCESS)
		{
			// return typed response
			EventsFetchResponse getEventsResponse = EventsFetchResponse.fromObject(serializedObject);
			if (getEventsResponse == null)
				status = 0x10000007;
			
			callback(status, getEventsResponse);
		}
		else
		{
			callback(status, null);
		}
    }
	
}
