/*
 * Reports an invite to the PostInvite.hl endpoint from a PostTrackInviteRequest and delivers the
 * result to a callback. send checks for a shared authentication token, serializes the request to
 * JSON, posts it, and suspends until the request completes. It then runs the reply through
 * exception, presence, HTTP status, JSON decode and status-key checks. The reply is logged after
 * decoding and before parsing, and an OK status is turned into a PostTrackResponse whose token
 * becomes the new CTNet.AuthenticationToken.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using CTNetTypes;

class CTNetPostInvite
{
    public delegate void PostInviteCallback(int status, System.Object value);

    /// <summary>
    /// With a null token, no request is built or sent; the callback gets CTE_APP_NOT_AUTHENTICATED
    /// during the first step of the iteration.
    /// </summary>
    public static IEnumerator send(PostTrackInviteRequest postRequest, PostInviteCallback callback)
    {
        if (CTNet.AuthenticationToken == null)
        {
            callback(CTNet.CTE_APP_NOT_AUTHENTICATED, null);
            yield break;
        }

        //The base URL
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append(CTNet.BaseURL);
        sb.Append("PostInvite.hl");

        HLNetObjectMap postRequestObject = postRequest.toObject();
        if(postRequestObject == null)
        {
            //Return a failure
            callback(CTNet.CTE_FAILED_TO_CONVERT_REQUEST_OBJECT, null);
            yield break;
        }

        //Serialize the object to a Json string.
        string jsonString = HLNetJSONSerializer.Encode(postRequestObject);
        // A failed toObject and a failed Encode both report CTE_FAILED_TO_CONVERT_REQUEST_OBJECT,
        // so the callback cannot tell them apart.
        if(jsonString == null)
        {
            //Return a failure
            callback(CTNet.CTE_FAILED_TO_CONVERT_REQUEST_OBJECT, null);
            yield break;
        }
        CTNet.LogJSON("CTNetPostInvite : request", jsonString);

        //Use a HTTP request
        HLNetHTTPRequest request = CTNet.CreatePostRequest(sb.ToString(), jsonString, true);
        yield return request.Wait();

        //Check for exceptions
        if(request.exception != null)
        {
            CTNet.LogJSON("CTNetPostIAP : Exception", request.exception.Message);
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
        CTNet.LogJSON("CTNetPostInvite : response", responseText);

        HLNetObjectMap serializedObject = HLNetJSONSerializer.Decode<HLNetObjectMap>(responseText);
        if(serializedObject == null)
        {
            callback(CTNet.CTE_FAILED_TO_DESERIALIZE_RESPONSE_JSON, null);
            yield break;
        }

        int status;
        // Only the status key is needed here. When the status is not OK, the rest of the reply is
        // never parsed and the callback gets the server status with null.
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
