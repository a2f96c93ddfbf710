/// <summary>
/// Client-side failure codes, added to CTNet.CLIENT_EXCEPTION so they stay apart from the
/// server's own statuses (CTNet.Status) and from NETWORK_EXCEPTION plus an HTTP code.
/// </summary>
internal class CTNetConstants
{
    public const int CLIENT_EXCEPTION = 1;
    public const int CLIENT_NO_RESPONSE = 2;
    public const int CLIENT_RESPONSE_PARSE_ERROR = 3;
    public const int CLIENT_NO_STATUS = 4;
    public const int CLIENT_REQUEST_SERIALIZE_ERROR = 6;
    public const int CLIENT_RESPONSE_SERIALIZE_ERROR = 7;
    public const int CLIENT_NO_AUTHENTICATION_TOKEN = 8;
}
