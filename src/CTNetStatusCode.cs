/// <summary>
/// HTTP and server status values for the requests that compare against named codes.
/// </summary>
internal class CTNetStatusCode
{
    public const int HTTP_OK = 200;
    public const int HTTP_PROTOCOL_ERROR_BASE = CTNet.NETWORK_EXCEPTION;
    public const int OK = CTNet.STATUS_SUCCESS;
}
