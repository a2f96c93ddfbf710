/*
 * Registers a push-notification token with the server as a coroutine, with the same control flow
 * as the other CTNet senders. It first requires an existing auth token, then builds the URL from
 * CTNet.BaseURL, serializes the request to JSON and posts it. Any failure along the way reports
 * one CTNetStatus through the callback and ends the coroutine. On a server OK, the response's
 * token replaces CTNet.AuthenticationToken for later calls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using CTNetTypes;

internal class CTNetPostPNSToken
{
    public delegate void PostPNSTokenCallback( int status, object value );

	public static IEnumerator send( PostPnsTokenRequest postPnsRequest, PostPNSTokenCallback callback )
	{
		// With no token held, the call fails at once and sends nothing.
		if ( CTNet.AuthenticationToken == null )
		{
			// Not authenticated.
			callback( ( int )CTNetStatus.NotAuthenticated, null );
			yield break;
		}

		////////////////////////////////////////////////////////////////////////
		// Form the URL.

		StringBuilder sb = new StringBuilder();
		// The endpoint name is appended straight after BaseURL with no separator added.
		sb.Append( CTNet.BaseURL );

		sb.Append( "PostPNSToken.hl" );

		////////////////////////////////////////////////////////////////////////
		// Form the request object.

		HLNetObjectMap postPnsRequestObject = postPnsRequest.toObject();
		// A null map means one of the request's fields could not be written, and this is reported
		// as an encoding failure.
		if ( postPnsRequestObject == null )
		{
			// Failed to form request JSON.
			callback( ( int )CTNetStatus.FailedToEncodeRequestJSON, null );
			yield break;
		}

		////////////////////////////////////////////////////////////////////////
		// Form the JSON request.

		string jsonString = HLNetJSONSerializer.Encode( postPnsRequestObject );
		if ( jsonString == null )
		{
			// Failed to encode request JSON.
			callback( ( int )CTNetStatus.FailedToEncodeRequestJSON, null );
			yield break;
		}

		CTNet.LogJSON( "CTNetPostPNSToken : request", jsonString );

		////////////////////////////////////////////////////////////////////////
		// Wait for the result.
		HLNetHTTPRequest request = CTNet.CreatePostRequest( sb.ToString(), jsonString, true );
		// The coroutine suspends until the HTTP request completes.
		yield return request.Wait();

		////////////////////////////////////////////////////////////////////////
		// Process the result.

		if ( request.exception != null )
		{
			// Error.
			CTNet.LogJSON( "CTNetPostPNSToken : Exception", request.exception.Message );
			// Only the exception message is logged, and the callback receives a generic low-level
			// status.
			callback( ( int )CTNetStatus.LowLevelHTTPException, null );
			yield break;
		}

		// A missing response with no exception is reported separately, as ResponseFailed.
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
			// The status reported above encodes the HTTP code as an offset, for example HTTPError
			// + 500 for a server error.
			yield break;
		}

		////////////////////////////////////////////////////////////////////////
		// Deserialize the response.

		string responseText = HLNetCrypto.Decode( request.response );

		CTNet.LogJSON( "CTNetPostPNSToken : response", responseText);

		// The response body is decrypted first and then parsed, so a decryption that yields
		// non-JSON text lands in this null branch.
		HLNetObjectMap serializedObject = HLNetJSONSerializer.Decode<HLNetObjectMap>( responseText );
		if ( serializedObject == null )
		{
			// Failed to decode response JSON.
			callback( ( int )CTNetStatus.FailedToDecodeResponseJSON, null );
			yield break;
		}

		int status;
		// The "status" key is read before the full response is parsed, so a server error can be
		// reported without the other fields.
		if ( !serializedObject.deserialize( "status", out status ) )
		{
			// Invalid response.
			callback( ( int )CTNetStatus.InvalidResponse, null );
			yield break;
		}

		if ( status == ( int )CTNetStatus.OK )
		{
			// Deserialize.
			PostPnsTokenResponse postResponse = PostPnsTokenResponse.fromObject( serializedObject );
			if ( postResponse == null )
			{
				// An OK status whose body fails to parse becomes FailedToParseResponseJSON, and
				// the token is left untouched.
				status = ( int )CTNetStatus.FailedToParseResponseJSON;
			}
			else
			{
				// Persist the new AuthenticationToken.
				CTNet.AuthenticationToken = postResponse.AuthenticationToken;
			}

			// The typed response is passed only here, and it is null when parsing failed.
			callback( status, postResponse );
		}
		else
		{
			// Report the error.
			callback( status, null );
		}
	} // send

} // CTNetPostPNSToken
