using System.Collections.Specialized;
using System.Text;

/// <summary>
/// An HTTP reply: status code, headers (names looked up in any case) and body.
/// </summary>
public class HLNetHTTPResponse
{
    public HLNetHTTPResponse(int status, NameValueCollection headers, byte[] bytes)
    {
        this.status = status;
        this.headers = headers;
        Bytes = bytes;
    }

    public int status { get; private set; }

    public NameValueCollection headers { get; private set; }

    public byte[] Bytes { get; private set; }

    public string Text
    {
        get { return Encoding.UTF8.GetString(Bytes); }
    }
}
