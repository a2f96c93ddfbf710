public class ServerURLs
{
	public static string ABTestServer	= "http://dl.downloads.example/ct4/abtests/";
	public static string BundleAddress	= "http://dl.downloads.example/ct4/";
	/// <summary>
	/// Server path carries a numeric suffix; it also appears in the debug bundle line.
	/// The environment variable GAME_SERVER_URL (e.g. http://127.0.0.1:5080/), when set, replaces it.
	/// </summary>
	public static string MainServer { get { return System.Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "https://prod.server.example:8443/SonicDashBoom" + 16.ToString() + "/"; } }
}
