/*
 * Runs as a coroutine that posts a name-check request and reports the outcome through exactly one
 * callback call on every path. The request becomes a map, then JSON, and is sent as a POST to
 * BaseURL plus "CheckName.hl". The caller's coroutine runner must drive the enumerator so the wait
 * on the HTTP request can finish. The reply is decrypted by HLNetCrypto.Decode, parsed and checked
 * for a "status" field. On success, the token in the response replaces the one held in CTNet.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using CTNetTypes;

internal class CTNetCheckName
{
    public delegate void CheckNameCallback(int status, object value);

    public CTNetCheckName()
    {
    }

    public static IEnumerator send(CheckNameRequest checkNameRequest, CheckNameCallback callback)
    {
        // A token must already be present; without one the callback fires before any URL or
        // request is built.
        if (CTNet.AuthenticationToken == null)
        {
            callback(0x10000008, null);
            yield break;
        }

        StringBuilder sb = new StringBuilder();
        sb.Append(CTNet.BaseURL);
        sb.Append("CheckName.hl");

        // create request
        HLNetObjectMap checkNameRequestObject = checkNameRequest.toObject();

        if (checkNameRequestObject == null)
        {
            callback(0x10000006, null);
            yield break;
        }

        string jsonString = HLNetJSONSerializer.Encode(checkNameRequestObject);
        if (jsonString == null)
        {
            callback(0x10000006, null);
            yield break;
        }

        // create message
        CTNet.LogJSON("CTNetCheckName : request", jsonString);

        HLNetHTTPRequest request = CTNet.CreatePostRequest(sb.ToString(), jsonString, true);

        yield return request.Wait();

        if (request.exception != null)
        {
            CTNet.LogJSON("CTNetCheckName : Exception", request.exception.Message);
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
            // HTTP failures are offset into their own range, so a 404 reaches the callback as
            // 0x20000000 + 404 = 0x20000194.
            callback(0x20000000 + request.response.status, null);
            yield break;
        }

        // decode response
        string responseText = HLNetCrypto.Decode(request.response);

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
            CheckNameResponse postResponse = CheckNameResponse.fromObject(serializedObject);
            if (postResponse == null)
            {
                // A success status whose body fails typed parsing is reported under a separate
                // code with a null value, and CTNet.AuthenticationToken is left as it was.
                status = 0x10000007;
            }
            else
            {
                CTNet.AuthenticationToken = postResponse.AuthenticationToken;
            }

            callback(status, postResponse);
        }
        else
        {
            callback(status, null);
        }
    }

}
