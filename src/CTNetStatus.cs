/// <summary>
/// The same codes as CTNet's CLIENT_EXCEPTION + CTNetConstants and NETWORK_EXCEPTION, under the
/// names the newer requests use (cast to int).
/// </summary>
internal enum CTNetStatus
{
    OK = CTNet.STATUS_SUCCESS,
    LowLevelHTTPException = CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_EXCEPTION,
    ResponseFailed = CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_NO_RESPONSE,
    FailedToDecodeResponseJSON = CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_RESPONSE_PARSE_ERROR,
    InvalidResponse = CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_NO_STATUS,
    FailedToEncodeRequestJSON = CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_REQUEST_SERIALIZE_ERROR,
    FailedToParseResponseJSON = CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_RESPONSE_SERIALIZE_ERROR,
    NotAuthenticated = CTNet.CLIENT_EXCEPTION + CTNetConstants.CLIENT_NO_AUTHENTICATION_TOKEN,
    HTTPError = CTNet.NETWORK_EXCEPTION,
}
