/*
 * Sends a client exception report to the PostException.hl endpoint and passes the result to a
 * callback. send goes through fixed stages: token check, request-to-JSON conversion, and an
 * awaited POST through CTNet.CreatePostRequest. It then checks, in order, for a thrown exception,
 * a missing reply, a non-OK HTTP status, undecodable JSON and a missing status key, and each
 * failed check ends with its own code and a null value. A reply with an OK status is read as a
 * PostTrackResponse, whose token replaces CTNet.AuthenticationToken.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using CTNetTypes;

class CTNetPostException
{
    public delegate void PostExceptionCallback(int status, System.Object value);

    /// <summary>
    /// The caller must keep iterating the enumerator past the request wait. Apart from the three
    /// checks made before the request is created, the callback fires only after that point.
    /// </summary>
    public static IEnumerator send(PostExceptionRequest postExceptionRequest, PostExceptionCallback callback)
    {
        if (CTNet.AuthenticationToken == null)
        {
            callback(CTNet.CTE_APP_NOT_AUTHENTICATED, null);
            yield break;
        }

        //The base URL
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append(CTNet.BaseURL);
        sb.Append("PostException.hl");

        HLNetObjectMap postExceptionRequestObject = postExceptionRequest.toObject();
        if(postExceptionRequestObject == null)
        {
            //Return a failure
            callback(CTNet.CTE_FAILED_TO_CONVERT_REQUEST_OBJECT, null);
            yield break;
        }

        //Serialize the object to a Json string.
        string jsonString = HLNetJSONSerializer.Encode(postExceptionRequestObject);
        if(jsonString == null)
        {
            //Return a failure
            callback(CTNet.CTE_FAILED_TO_CONVERT_REQUEST_OBJECT, null);
            yield break;
        }
        CTNet.LogJSON("CTNetPostException : request", jsonString);

        HLNetHTTPRequest request = CTNet.CreatePostRequest(sb.ToString(), jsonString, true);
        yield return request.Wait();

        //Check for exceptions
        if(request.exception != null)
        {
            CTNet.LogJSON("CTNetPostException : Exception", request.exception.Message);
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
        CTNet.LogJSON("CTNetPostException : response", responseText);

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
            PostTrackResponse postResponse = PostTrackResponse.fromObject(serializedObject);
            if(postResponse == null)
            {
                // If fromObject fails, the OK status is swapped for a conversion error, the
                // callback gets null, and the shared token stays unchanged.
                status = CTNet.CTE_FAILED_TO_CONVERT_RESPONSE_OBJECT;
            }
            else
            {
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
