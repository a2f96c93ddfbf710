/*
 * Syncs the player's friend list with the server as a coroutine and reports the result through a
 * callback. It requires a held auth token, builds the URL, encodes the request to JSON, logs and
 * records that JSON, posts it, and waits. Failures are checked in a fixed order: exception,
 * missing response, HTTP status, decode, missing "status". Each one reports its own CTNetStatus
 * and ends the coroutine. On a server OK the reply becomes an UpdateFriendsResponse whose token
 * replaces CTNet.AuthenticationToken.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using CTNetTypes;

internal class CTNetUpdateFriends
{
    public delegate void UpdateFriendsCallback( int status, object value );

	public static IEnumerator send( UpdateFriendsRequest updateFriendsRequest, UpdateFriendsCallback callback )
	{
		// If no token is held, nothing is encoded or sent.
		if ( CTNet.AuthenticationToken == null )
		{
			// Not authenticated.
			callback( ( int )CTNetStatus.NotAuthenticated, null );
			yield break;
		}

		////////////////////////////////////////////////////////////////////////
		// Form the URL.

		StringBuilder sb = new StringBuilder();
		// The endpoint is BaseURL followed directly by "UpdateFriends.hl".
		sb.Append( CTNet.BaseURL );

		sb.Append( "UpdateFriends.hl" );

		////////////////////////////////////////////////////////////////////////
		// Form the request object.

		HLNetObjectMap updateFriendsRequestObject = updateFriendsRequest.toObject();
		// A null map means the hash or the friends array failed to serialize, and this reports
		// FailedToEncodeRequestJSON.
		if ( updateFriendsRequestObject == null )
		{
			// Failed to form request JSON.
			callback( ( int )CTNetStatus.FailedToEncodeRequestJSON, null );
			yield break;
		}

		////////////////////////////////////////////////////////////////////////
		// Form the JSON request.

		string jsonString = HLNetJSONSerializer.Encode( updateFriendsRequestObject );
		if ( jsonString == null )
		{
			// Failed to encode request JSON.
			callback( ( int )CTNetStatus.FailedToEncodeRequestJSON, null );
			yield break;
		}

		CTNet.LogJSON( "CTNetUpdateFriends : request", jsonString );

		// The request JSON is recorded under "UpdateFriends" before the request is created, so it
		// is recorded even if the send later fails.
		CTNet.RecordJSON( "UpdateFriends", jsonString );

		////////////////////////////////////////////////////////////////////////
		// Wait for the result.
		HLNetHTTPRequest request = CTNet.CreatePostRequest( sb.ToString(), jsonString, true );
		// The coroutine pauses until the POST completes.
		yield return request.Wait();

		////////////////////////////////////////////////////////////////////////
		// Process the result.

		if ( request.exception != null )
		{
			// Error.
			CTNet.LogJSON( "CTNetUpdateFriends : Exception", request.exception.Message );
			// Transport exceptions are reported before the response is examined, because no usable
			// reply exists in that case.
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
			// The HTTP failure reported above is HTTPError plus the raw code, so 503 gives
			// HTTPError + 503.
			yield break;
		}

		////////////////////////////////////////////////////////////////////////
		// Deserialize the response.

		string responseText = HLNetCrypto.Decode( request.response );

		CTNet.LogJSON( "CTNetUpdateFriends : response", responseText);

		// The body is decrypted first and then parsed into a map, and a null result means the text
		// was not a decodable object.
		HLNetObjectMap serializedObject = HLNetJSONSerializer.Decode<HLNetObjectMap>( responseText );
		if ( serializedObject == null )
		{
			// Failed to decode response JSON.
			callback( ( int )CTNetStatus.FailedToDecodeResponseJSON, null );
			yield break;
		}

		int status;
		// Only the "status" key is read here, so a server error status reaches the callback
		// without the friend data.
		if ( !serializedObject.deserialize( "status", out status ) )
		{
			// Invalid response.
			callback( ( int )CTNetStatus.InvalidResponse, null );
			yield break;
		}

		// The typed response, including ActiveFriends, is parsed only when the server reports OK.
		if ( status == ( int )CTNetStatus.OK )
		{
			// Deserialize.
			UpdateFriendsResponse updateFriendsResponse = UpdateFriendsResponse.fromObject( serializedObject );
			if ( updateFriendsResponse == null )
			{
				// A parse failure, such as a missing "activeFriends" entry, turns the OK into
				// FailedToParseResponseJSON and leaves the stored token unchanged.
				status = ( int )CTNetStatus.FailedToParseResponseJSON;
			}
			else
			{
				// Persist the new AuthenticationToken.
				CTNet.AuthenticationToken = updateFriendsResponse.AuthenticationToken;
			}

			// The callback receives the parsed response on success, or null after a parse failure.
			callback( status, updateFriendsResponse );
		}
		else
		{
			// Report the error.
			callback( status, null );
		}
	} // send

} // CTNetUpdateFriends
