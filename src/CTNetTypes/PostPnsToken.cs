/*
 * Describes the push-notification token registration: a request with three strings and a response
 * with status and token. Each class converts to and from an HLNetObjectMap key by key. toObject
 * and fromObject return null on the first key that fails, so callers only ever see fully converted
 * objects. The sender posts the request's map as JSON and reads the response's token to refresh
 * the shared one.
 */
using System.Xml.Serialization;

namespace CTNetTypes
{
/*
================
PostPnsTokenRequest
================
*/
public class PostPnsTokenRequest : HLNetSerializableObject
{
    /// <summary>
    /// All three strings start as null and are meant to be set through the properties before
    /// sending.
    /// </summary>
    private string m_platform;
    private string m_locale;
    private string m_pnsToken;

    public PostPnsTokenRequest()
    {
        m_platform = null;
        m_locale = null;
        m_pnsToken = null;
    }

    // Serialization.
    public bool serialize( HLNetObjectMapInterface objectMap )
    {
		// The keys are written in the order "platform", "locale", "pnsToken". Whatever serialize
		// does with a null value decides whether an unset field aborts the request.
		if ( !objectMap.serialize( "platform", m_platform ) ) return false;
		if ( !objectMap.serialize( "locale", m_locale ) ) return false;
		if ( !objectMap.serialize( "pnsToken", m_pnsToken ) ) return false;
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
		// The keys are read back in the same order, and any missing key makes the whole
		// deserialize fail.
		if ( !objectMap.deserialize( "platform", out m_platform ) ) return false;
		if ( !objectMap.deserialize( "locale", out m_locale ) ) return false;
		if ( !objectMap.deserialize( "pnsToken", out m_pnsToken ) ) return false;
        return true;
    }

    // Deserialization.
    public static PostPnsTokenRequest fromObject( HLNetObjectMapInterface objectMap )
    {
        // Returns null rather than a partly filled request when any key is missing.
        PostPnsTokenRequest outObject = new PostPnsTokenRequest();
        if ( !outObject.deserialize( objectMap ) ) return null;
        return outObject;
    }

	public string Platform
    {
        get { return m_platform; }
        set { m_platform = value; }
    }

	public string Locale
    {
        get { return m_locale; }
        set { m_locale = value; }
    }

	public string PnsToken
    {
        get { return m_pnsToken; }
        set { m_pnsToken = value; }
    }
}; // PostPnsTokenRequest

/*
================
PostPnsTokenResponse
================
*/
public class PostPnsTokenResponse : HLNetSerializableObject
{
    /// <summary>
    /// Status defaults to 0, and the token stays null until deserialization.
    /// </summary>
    private int m_status;
    private string m_authenticationToken;

    public PostPnsTokenResponse()
    {
        m_status = 0;
        m_authenticationToken = null;
    }

    // Serialization.
    public bool serialize( HLNetObjectMapInterface objectMap )
    {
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
		// A response without "authenticationToken" fails here, and the sender then reports
		// FailedToParseResponseJSON without touching the stored token.
		if ( !objectMap.deserialize( "status", out m_status ) ) return false;
		if ( !objectMap.deserialize( "authenticationToken", out m_authenticationToken ) ) return false;
        return true;
    }

    // Deserialization.
    public static PostPnsTokenResponse fromObject( HLNetObjectMapInterface objectMap )
    {
        // A new object is created for each call and is returned only when both keys were read.
        PostPnsTokenResponse outObject = new PostPnsTokenResponse();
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
}; // PostPnsTokenResponse

} // CTNetTypes namespace
