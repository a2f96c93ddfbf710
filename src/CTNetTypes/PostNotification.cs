/*
 * Defines the request and response shapes for posting notifications, each converting to and from
 * an HLNetObjectMap. The request carries an array of NotificationAction under "actions", written
 * through the map's generic array overload. The response carries "status" and
 * "authenticationToken", and the sender reads its token to refresh the shared one. Every toObject
 * or fromObject returns null if any key fails.
 */
using System.Xml.Serialization;

namespace CTNetTypes
{
/*
================
PostNotificationRequest
================
*/
public class PostNotificationRequest : HLNetSerializableObject
{
    /// <summary>
    /// The array starts as null until the caller assigns Actions.
    /// </summary>
    private NotificationAction[] m_actions;

    public PostNotificationRequest()
    {
        m_actions = null;
    }

    // Serialization.
    public bool serialize( HLNetObjectMapInterface objectMap )
    {
		// The generic overload serializes each NotificationAction element, and a false return
		// makes toObject yield null, which the sender reports as an encoding failure.
		if ( !objectMap.serialize<NotificationAction>( "actions", m_actions ) ) return false;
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
		// Deserializing rebuilds the array from the "actions" entry, and a failure leaves no
		// usable request.
		if ( !objectMap.deserialize<NotificationAction>( "actions", out m_actions ) ) return false;
        return true;
    }

    // Deserialization.
    public static PostNotificationRequest fromObject( HLNetObjectMapInterface objectMap )
    {
        PostNotificationRequest outObject = new PostNotificationRequest();
        if ( !outObject.deserialize( objectMap ) ) return null;
        return outObject;
    }

	public NotificationAction[] Actions
    {
        get { return m_actions; }
        set { m_actions = value; }
    }
}; // PostNotificationRequest

/*
================
PostNotificationResponse
================
*/
public class PostNotificationResponse : HLNetSerializableObject
{
    private int m_status;
    private string m_authenticationToken;

    public PostNotificationResponse()
    {
        // Status starts at 0 and the token at null until deserialize fills them.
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
		// Both keys must read successfully. If "authenticationToken" is missing, fromObject
		// returns null and the sender reports a parse failure.
		if ( !objectMap.deserialize( "status", out m_status ) ) return false;
		if ( !objectMap.deserialize( "authenticationToken", out m_authenticationToken ) ) return false;
        return true;
    }

    // Deserialization.
    public static PostNotificationResponse fromObject( HLNetObjectMapInterface objectMap )
    {
        // A fresh instance is filled and returned only when every key succeeds.
        PostNotificationResponse outObject = new PostNotificationResponse();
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
}; // PostNotificationResponse

} // CTNetTypes namespace
