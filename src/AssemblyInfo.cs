using System.Runtime.CompilerServices;

// The tests and the game server stand-in use the internal CTNet classes (session state, status codes).
[assembly: InternalsVisibleTo("Tests")]
[assembly: InternalsVisibleTo("GameServer")]
