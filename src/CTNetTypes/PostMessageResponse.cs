/*
 * Holds a server reply of a status code and an authentication token, and converts it to and from
 * an HLNetObjectMap under the keys "status" and "authenticationToken". toObject and fromObject
 * wrap serialize and deserialize, and each returns null as soon as any key fails, never a partly
 * filled result.
 */
using System.Xml.Serialization;

namespace CTNetTypes
{
/*
================
PostMessageResponse
================
*/
public class PostMessageResponse : HLNetSerializableObject
{
    private int m_status;
    private string m_authenticationToken;

    /// <summary>
    /// The defaults are status 0 and a null token, and deserialize overwrites them.
    /// </summary>
    public PostMessageResponse()
    {
        m_status = 0;
        m_authenticationToken = null;
    }

    // Serialization.
    public bool serialize( HLNetObjectMapInterface objectMap )
    {
		// The keys are written in a fixed order, and the first failure stops the rest.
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
		// Fields are filled in key order, so a failure on the token key leaves status already set.
		// fromObject then discards the object.
		if ( !objectMap.deserialize( "status", out m_status ) ) return false;
		if ( !objectMap.deserialize( "authenticationToken", out m_authenticationToken ) ) return false;
        return true;
    }

    // Deserialization.
    public static PostMessageResponse fromObject( HLNetObjectMapInterface objectMap )
    {
        PostMessageResponse outObject = new PostMessageResponse();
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
}; // PostMessageResponse

} // CTNetTypes namespace
