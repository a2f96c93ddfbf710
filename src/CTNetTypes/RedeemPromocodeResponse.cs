/*
 * Holds the reply to a promo-code redemption: a status code and a replacement authentication
 * token. It converts to and from an HLNetObjectMap under "status" and "authenticationToken". The
 * fromObject and toObject helpers return null if either key fails.
 */
using System.Xml.Serialization;

namespace CTNetTypes
{
/*
================
RedeemPromocodeResponse
================
*/
public class RedeemPromocodeResponse : HLNetSerializableObject
{
    private int m_status;
    private string m_authenticationToken;

    /// <summary>
    /// The fields default to status 0 and a null token.
    /// </summary>
    public RedeemPromocodeResponse()
    {
        m_status = 0;
        m_authenticationToken = null;
    }

    // Serialization.
    public bool serialize( HLNetObjectMapInterface objectMap )
    {
		// Status is written before the token, and a failure on either one stops serialization.
		if ( !objectMap.serialize( "status", m_status ) ) return false;
		if ( !objectMap.serialize( "authenticationToken", m_authenticationToken ) ) return false;
        return true;
    }

    // Serialization
    public HLNetObjectMap toObject()
    {
        HLNetObjectMap objectMap = new HLNetObjectMap();
        if ( !serialize( objectMap ) ) return null;
        return objectMap;
    }

    // Deserialization.
    public bool deserialize( HLNetObjectMapInterface objectMap )
    {
		// The redeem sender only calls this after reading an OK "status", so this step mainly
		// checks that the token key is present.
		if ( !objectMap.deserialize( "status", out m_status ) ) return false;
		if ( !objectMap.deserialize( "authenticationToken", out m_authenticationToken ) ) return false;
        return true;
    }

    // Deserialization.
    public static RedeemPromocodeResponse fromObject( HLNetObjectMapInterface objectMap )
    {
        // Returns null on any missing key, which the sender turns into FailedToParseResponseJSON.
        RedeemPromocodeResponse outObject = new RedeemPromocodeResponse();
        if ( !outObject.deserialize( objectMap ) ) return null;
        return outObject;
    }

	public int Status
    {
        get { return m_status; }
        set { m_status = value; }
    }

	public string AuthenticationToken
    {
        get { return m_authenticationToken; }
        set { m_authenticationToken = value; }
    }
}; // RedeemPromocodeResponse

} // CTNetTypes namespace
