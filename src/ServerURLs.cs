public class ServerURLs
{
	public static string ABTestServer	= "http://dl.downloads.example/ct4/abtests/";
	public static string BundleAddress	= "http://dl.downloads.example/ct4/";
	/// <summary>
	/// Server path carries a numeric suffix; it also appears in the debug bundle line.
	/// </summary>
	public static readonly string MainServer = "https://prod.server.example:8443/SonicDashBoom" + 16.ToString() + "/";
}
