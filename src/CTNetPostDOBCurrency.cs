/*
 * Posts a date-of-birth and currency-date request to the PostDOBCurrency.hl endpoint and reports
 * the outcome through a callback. send runs as an iterator. It checks the shared CTNet
 * authentication token, builds the URL from CTNet.BaseURL, turns the request into an object map
 * and then JSON, and suspends on the HTTP wait. It then checks the result in stages and builds a
 * PostDOBCurrencyResponse. Every path that finishes invokes the callback once, with a status and
 * either the response or null, and a successful reply replaces the shared token with the one it
 * returns.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using CTNetTypes;

class CTNetPostDOBCurrency
{
    public delegate void PostDOBCurrencyCallback(int status, System.Object value);

    /// <summary>
    /// Failure codes come from three sources: CTNet.CTE_* values for local faults,
    /// HTTP_PROTOCOL_ERROR_BASE plus the HTTP code for transport replies, and the server's own
    /// status for rejected requests.
    /// </summary>
    public static IEnumerator send(PostDOBCurrencyRequest postDOBRequest, PostDOBCurrencyCallback callback)
    {
        if (CTNet.AuthenticationToken == null)
        {
            callback(CTNet.CTE_APP_NOT_AUTHENTICATED, null);
            yield break;
        }

        //The base URL
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append(CTNet.BaseURL);
        sb.Append("PostDOBCurrency.hl");

        HLNetObjectMap postDOBRequestObject = postDOBRequest.toObject();
        if(postDOBRequestObject == null)
        {
            //Return a failure
            callback(CTNet.CTE_FAILED_TO_CONVERT_REQUEST_OBJECT, null);
            yield break;
        }

        //Serialize the object to a Json string.
        string jsonString = HLNetJSONSerializer.Encode(postDOBRequestObject);
        if(jsonString == null)
        {
            //Return a failure
            callback(CTNet.CTE_FAILED_TO_CONVERT_REQUEST_OBJECT, null);
            yield break;
        }
        CTNet.LogJSON("CTNetPostDOBRequest : request", jsonString);

        HLNetHTTPRequest request = CTNet.CreatePostRequest(sb.ToString(), jsonString, true);
        yield return request.Wait();

        //Check for exceptions
        if(request.exception != null)
        {
            CTNet.LogJSON("CTNetPostDOBRequest : Exception", request.exception.Message);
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
        CTNet.LogJSON("CTNetPostDOBCurrency : response", responseText);

        HLNetObjectMap serializedObject = HLNetJSONSerializer.Decode<HLNetObjectMap>(responseText);
        if(serializedObject == null)
        {
            callback(CTNet.CTE_FAILED_TO_DESERIALIZE_RESPONSE_JSON, null);
            yield break;
        }

        int status;
        // The status key is read on its own first, so a server rejection is reported even when the
        // rest of the reply would not fit the response type.
        if(!serializedObject.deserialize("status", out status, false))
        {
            callback(CTNet.CTE_FAILED_TO_FIND_STATUS_CODE, null);
            yield break;
        }

        //If it is OK, return the response to the callback and we are done.
        if(status == CTNetStatusCode.OK)
        {
            PostDOBCurrencyResponse postResponse = PostDOBCurrencyResponse.fromObject(serializedObject);
            if(postResponse == null)
            {
                status = CTNet.CTE_FAILED_TO_CONVERT_RESPONSE_OBJECT;
            }
            else
            {
                // The shared token is overwritten with the returned one, and the entry check of
                // the next send reads this new value.
                CTNet.AuthenticationToken = postResponse.AuthenticationToken;
            }
            callback(status, postResponse);
            yield break;
        }
        else
        {
            callback(status, null);
        }
    }
}
