/*
 * Redeems a promo code through a GET request run as a coroutine, with the code carried in the
 * query string instead of a JSON body. It requires a held auth token, waits for the reply, and
 * then applies the same ladder of exception, missing-response, HTTP, decode and status checks as
 * the POST senders. On a server OK it parses the response and replaces CTNet.AuthenticationToken.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using CTNetTypes;

internal class CTNetRedeemPromoCode
{
    public delegate void RedeemPromoCodeCallback( int status, object value );

	public static IEnumerator send( string promoCode, RedeemPromoCodeCallback callback )
	{
		// Without a token the redemption is refused before any URL is built.
		if ( CTNet.AuthenticationToken == null )
		{
			// Not authenticated.
			callback( ( int )CTNetStatus.NotAuthenticated, null );
			yield break;
		}

		////////////////////////////////////////////////////////////////////////
		// Form the URL.

		int checksum = 1;
		StringBuilder sb = new StringBuilder();
		sb.Append( CTNet.BaseURL );
		// The final URL is BaseURL + "RedeemPromoCode.hl?guid=1&code=" + promoCode. For example,
		// the code ABC gives "...RedeemPromoCode.hl?guid=1&code=ABC", and the code is appended as
		// given.
		sb.Append( "RedeemPromoCode.hl?guid=" );
		sb.Append( checksum.ToString() );
		sb.Append( "&code=" );
		sb.Append( promoCode );

		// There is no body to log, so the full URL is logged as the request.
		CTNet.LogJSON( "CTNetRedeemPromoCode : request", sb.ToString() );

		////////////////////////////////////////////////////////////////////////
		// Wait for the result.
		HLNetHTTPRequest request = CTNet.CreateGetRequest( sb.ToString() );
		// The coroutine suspends here until the GET request completes.
		yield return request.Wait();

		////////////////////////////////////////////////////////////////////////
		// Process the result.

		if ( request.exception != null )
		{
			// Error.
			CTNet.LogJSON( "CTNetRedeemPromoCode : Exception", request.exception.Message );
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
			// The HTTP failure reported above is HTTPError plus the raw HTTP code.
			yield break;
		}

		////////////////////////////////////////////////////////////////////////
		// Deserialize the response.

		string responseText = HLNetCrypto.Decode( request.response );

		CTNet.LogJSON( "CTNetRedeemPromoCode : response", responseText);

		HLNetObjectMap serializedObject = HLNetJSONSerializer.Decode<HLNetObjectMap>( responseText );
		if ( serializedObject == null )
		{
			// Failed to decode response JSON.
			callback( ( int )CTNetStatus.FailedToDecodeResponseJSON, null );
			yield break;
		}

		int status;
		// A reply without a readable "status" reports InvalidResponse.
		if ( !serializedObject.deserialize( "status", out status ) )
		{
			// Invalid response.
			callback( ( int )CTNetStatus.InvalidResponse, null );
			yield break;
		}

		if ( status == ( int )CTNetStatus.OK )
		{
			// Deserialize.
			RedeemPromocodeResponse codeResponse = RedeemPromocodeResponse.fromObject( serializedObject );
			if ( codeResponse == null )
			{
				// Parse failure on an OK reply is reported as FailedToParseResponseJSON with a
				// null value.
				status = ( int )CTNetStatus.FailedToParseResponseJSON;
			}
			else
			{
				// Persist the new AuthenticationToken.
				CTNet.AuthenticationToken = codeResponse.AuthenticationToken;
			}

			// The token is replaced only when parsing succeeded. The response object, or null,
			// goes to the callback.
			callback( status, codeResponse );
		}
		else
		{
			// Report the error.
			callback( status, null );
		}
	} // send

} // CTNetRedeemPromoCode
