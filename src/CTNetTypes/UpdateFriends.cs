/*
 * Defines the friend-list sync exchange. The request sends a 64-bit hash of the friend lists
 * together with FriendEntry records. The response returns a status, ActiveFriend records and a new
 * token. Each class maps its fields to HLNetObjectMap keys in a fixed order. Any single failing
 * key makes toObject or fromObject return null, so the sender never acts on a partial object.
 */
using System.Xml.Serialization;

namespace CTNetTypes
{
/*
================
UpdateFriendsRequest
================
*/
public class UpdateFriendsRequest : HLNetSerializableObject
{
    /// <summary>
    /// The hash is a 64-bit long that starts at 0, and friends starts as null until it is assigned.
    /// </summary>
    private long m_friendListsHash;
    private FriendEntry[] m_friends;

    public UpdateFriendsRequest()
    {
        m_friendListsHash = 0;
        m_friends = null;
    }

    // Serialization.
    public bool serialize( HLNetObjectMapInterface objectMap )
    {
		// The hash is written before the array, so a hash failure skips the friends entirely.
		if ( !objectMap.serialize( "friendListsHash", m_friendListsHash ) ) return false;
		// The generic overload writes each FriendEntry under "friends".
		if ( !objectMap.serialize<FriendEntry>( "friends", m_friends ) ) return false;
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
		// Reading fills the hash first and then rebuilds the FriendEntry array.
		if ( !objectMap.deserialize( "friendListsHash", out m_friendListsHash ) ) return false;
		if ( !objectMap.deserialize<FriendEntry>( "friends", out m_friends ) ) return false;
        return true;
    }

    // Deserialization.
    public static UpdateFriendsRequest fromObject( HLNetObjectMapInterface objectMap )
    {
        // A request rebuilt from a map is returned only if both keys read successfully.
        UpdateFriendsRequest outObject = new UpdateFriendsRequest();
        if ( !outObject.deserialize( objectMap ) ) return null;
        return outObject;
    }

	public long FriendListsHash
    {
        get { return m_friendListsHash; }
        set { m_friendListsHash = value; }
    }

	public FriendEntry[] Friends
    {
        get { return m_friends; }
        set { m_friends = value; }
    }
}; // UpdateFriendsRequest

/*
================
UpdateFriendsResponse
================
*/
public class UpdateFriendsResponse : HLNetSerializableObject
{
    private int m_status;
    private ActiveFriend[] m_activeFriends;
    private string m_authenticationToken;

    public UpdateFriendsResponse()
    {
        // Defaults are status 0, no active friends and no token.
        m_status = 0;
        m_activeFriends = null;
        m_authenticationToken = null;
    }

    // Serialization.
    public bool serialize( HLNetObjectMapInterface objectMap )
    {
		if ( !objectMap.serialize( "status", m_status ) ) return false;
		// Active friends are written between the status and the token, in the same key order used
		// when reading.
		if ( !objectMap.serialize<ActiveFriend>( "activeFriends", m_activeFriends ) ) return false;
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
		if ( !objectMap.deserialize( "status", out m_status ) ) return false;
		// The token is read only after "activeFriends" succeeds, so a reply that has no
		// "activeFriends" entry makes fromObject return null. CTNetUpdateFriends then reports
		// FailedToParseResponseJSON and keeps the old token.
		if ( !objectMap.deserialize<ActiveFriend>( "activeFriends", out m_activeFriends ) ) return false;
		if ( !objectMap.deserialize( "authenticationToken", out m_authenticationToken ) ) return false;
        return true;
    }

    // Deserialization.
    public static UpdateFriendsResponse fromObject( HLNetObjectMapInterface objectMap )
    {
        // A fresh instance is returned only when all three keys deserialize.
        UpdateFriendsResponse outObject = new UpdateFriendsResponse();
        if ( !outObject.deserialize( objectMap ) ) return null;
        return outObject;
    }

	public int Status
    {
        get { return m_status; }
        set { m_status = value; }
    }

	public ActiveFriend[] ActiveFriends
    {
        get { return m_activeFriends; }
        set { m_activeFriends = value; }
    }

	public string AuthenticationToken
    {
        get { return m_authenticationToken; }
        set { m_authenticationToken = value; }
    }
}; // UpdateFriendsResponse

} // CTNetTypes namespace
