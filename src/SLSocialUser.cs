/*
 * Plain data record for a social-network user: network, id, name and avatar texture.
 */
using UnityEngine;

public class SLSocialUser
{
    public SLSocialNetworkType  network;
    public string               id;
    public string               name;
    public Texture2D            avatarImage;
}
