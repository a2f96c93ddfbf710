/*
 * Sends a notification post to the server as a coroutine and reports the outcome through a
 * callback. It checks that a token is held, builds the endpoint URL, turns the request into JSON,
 * posts it, and waits for the reply. It then runs a fixed series of failure checks, and each one
 * reports its own CTNetStatus and stops. Only when the server's own "status" field is OK does it
 * parse the typed response and replace the shared CTNet.AuthenticationToken, which later calls
 * check. Each return path calls the callback once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using CTNetTypes;

internal class CTNetPostNotification
{
    public delegate void PostNotificationCallback( int status, object value );

	public static IEnumerator send( PostNotificationRequest postRequest, PostNotificationCallback callback )
	{
		// A token from an earlier authenticated call is required, so with none held no request is
		// built or sent.
		if ( CTNet.AuthenticationToken == null )
		{
			// Not authenticated.
			callback( ( int )CTNetStatus.NotAuthenticated, null );
			yield break;
		}

		////////////////////////////////////////////////////////////////////////
		// Form the URL.

		StringBuilder sb = new StringBuilder();
		// No separator is inserted, so the URL is exactly BaseURL followed by
		// "PostNotification.hl".
		sb.Append( CTNet.BaseURL );

		sb.Append( "PostNotification.hl" );

		////////////////////////////////////////////////////////////////////////
		// Form the request object.

		HLNetObjectMap postRequestObject = postRequest.toObject();
		// toObject returns null if any field fails to serialize, and that case reports the same
		// status as a JSON encoding failure.
		if ( postRequestObject == null )
		{
			// Failed to form request JSON.
			callback( ( int )CTNetStatus.FailedToEncodeRequestJSON, null );
			yield break;
		}

		////////////////////////////////////////////////////////////////////////
		// Form the JSON request.

		string jsonString = HLNetJSONSerializer.Encode( postRequestObject );
		if ( jsonString == null )
		{
			// Failed to encode request JSON.
			callback( ( int )CTNetStatus.FailedToEncodeRequestJSON, null );
			yield break;
		}

		CTNet.LogJSON( "CTNetPostNotificaiton : request", jsonString );

		////////////////////////////////////////////////////////////////////////
		// Wait for the result.
		HLNetHTTPRequest request = CTNet.CreatePostRequest( sb.ToString(), jsonString, true );
		// Execution resumes here only after the request finishes, and only if the enumerator is
		// being driven, for example by StartCoroutine.
		yield return request.Wait();

		////////////////////////////////////////////////////////////////////////
		// Process the result.

		if ( request.exception != null )
		{
			// Error.
			CTNet.LogJSON( "CTNetPostNotificaiton : Exception", request.exception.Message );
			// A transport exception is checked before the response, because an exception means
			// there is no usable reply to inspect.
			callback( ( int )CTNetStatus.LowLevelHTTPException, null );
			yield break;
		}

		if ( request.response == null )
		{
			// Error.
			callback( ( int )CTNetStatus.ResponseFailed, null );
			yield break;
		}

		////////////////////////////////////////////////////////////////////////
		// Handle HTTP errors.
		if ( request.response.status != CTNetStatusCode.HTTP_OK )
		{
			// HTTP error.
			callback( ( int )CTNetStatus.HTTPError + request.response.status, null );
			// The HTTP failure status is HTTPError plus the raw code, so a 404 reports HTTPError +
			// 404 and the caller can subtract HTTPError to recover it.
			yield break;
		}

		////////////////////////////////////////////////////////////////////////
		// Deserialize the response.

		string responseText = HLNetCrypto.Decode( request.response );

		CTNet.LogJSON( "CTNetPostNotificaiton : response", responseText);

		// The decrypted text must parse to a JSON object map, and anything else yields null here.
		HLNetObjectMap serializedObject = HLNetJSONSerializer.Decode<HLNetObjectMap>( responseText );
		if ( serializedObject == null )
		{
			// Failed to decode response JSON.
			callback( ( int )CTNetStatus.FailedToDecodeResponseJSON, null );
			yield break;
		}

		int status;
		// A reply that has no readable integer "status" is rejected even if the HTTP transfer
		// succeeded.
		if ( !serializedObject.deserialize( "status", out status ) )
		{
			// Invalid response.
			callback( ( int )CTNetStatus.InvalidResponse, null );
			yield break;
		}

		// This is the server's application status, separate from the HTTP status checked earlier.
		if ( status == ( int )CTNetStatus.OK )
		{
			// Deserialize.
			PostNotificationResponse postResponse = PostNotificationResponse.fromObject( serializedObject );
			if ( postResponse == null )
			{
				// The status is overwritten, so the callback reports a parse failure with a null
				// value.
				status = ( int )CTNetStatus.FailedToParseResponseJSON;
			}
			else
			{
				// Persist the new AuthenticationToken.
				CTNet.AuthenticationToken = postResponse.AuthenticationToken;
			}

			// On a parse failure the token is left unchanged. On success the caller receives the
			// typed response object.
			callback( status, postResponse );
		}
		else
		{
			// Report the error.
			callback( status, null );
		}
	} // send

} // CTNetPostNotification
