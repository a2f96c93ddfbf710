using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Text;
using UnityEngine;

/// <summary>
/// One GET or POST sent through WWW. Run Wait() as a coroutine; afterwards either response holds
/// the reply (any HTTP status) or exception says why none came (no connection, timeout).
/// </summary>
public class HLNetHTTPRequest
{
    private string m_url;
    private byte[] m_body;
    private Dictionary<string, string> m_headers;

    /// <summary>
    /// Seconds to wait for the reply before giving up; 0 waits as long as it takes.
    /// </summary>
    public float timeout;

    public HLNetHTTPResponse response;

    public Exception exception;

    private HLNetHTTPRequest(string url, byte[] body, Dictionary<string, string> headers)
    {
        m_url = url;
        m_body = body;
        m_headers = new Dictionary<string, string>();
        if (headers != null)
        {
            foreach (KeyValuePair<string, string> header in headers)
            {
                // A header without a value (no token yet) is not sent.
                if (header.Value != null)
                {
                    m_headers[header.Key] = header.Value;
                }
            }
        }
    }

    public static HLNetHTTPRequest CreateGetRequest(string url, Dictionary<string, string> headers)
    {
        return new HLNetHTTPRequest(url, null, headers);
    }

    public static HLNetHTTPRequest CreatePostRequest(string url, string body, Dictionary<string, string> headers)
    {
        return new HLNetHTTPRequest(url, Encoding.UTF8.GetBytes(body ?? string.Empty), headers);
    }

    public IEnumerator Wait()
    {
        Stopwatch clock = Stopwatch.StartNew();
        using (WWW www = new WWW(m_url, m_body, m_headers))
        {
            while (!www.isDone)
            {
                if (timeout > 0.0f && clock.Elapsed.TotalSeconds > timeout)
                {
                    exception = new TimeoutException("No reply from " + m_url + " within " + timeout + " s");
                    yield break;
                }
                yield return null;
            }
            string statusLine;
            if (!www.responseHeaders.TryGetValue("STATUS", out statusLine))
            {
                exception = new Exception(www.error ?? "No reply from " + m_url);
                yield break;
            }
            NameValueCollection headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, string> header in www.responseHeaders)
            {
                headers[header.Key] = header.Value;
            }
            // "HTTP/1.1 200 OK": the code is the second word.
            response = new HLNetHTTPResponse(int.Parse(statusLine.Split(' ')[1]), headers, www.bytes);
        }
    }
}
