// The web-service stand-in's data: loaded from its seed file, kept in memory, with the tokens it
// has issued.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

public class SeedUser
{
    public string Id { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
    public string ContactId { get; set; }
    public bool ChangePassword { get; set; }
    public string EMailVerification { get; set; }
    public bool IsAdUser { get; set; }
    public bool ContactAdressExistent { get; set; }
    public string ContactAdress { get; set; }
}

public class Seed
{
    public int ApiVersion { get; set; }
    public List<SeedUser> Users { get; set; } = new();

    /// <summary>The whole seed file, for the data that the API renders per generation.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public System.Text.Json.Nodes.JsonObject Raw { get; set; }
}

public class Store
{
    private record Grant(string UserId, DateTimeOffset Expires);

    private readonly ConcurrentDictionary<string, Grant> _accessTokens = new();
    private readonly ConcurrentDictionary<string, Grant> _refreshTokens = new();

    private readonly string _seedFile;
    private DateTime _seedWritten;
    private Seed _data;

    public Store(string seedFile, bool ecs, int tokenSeconds, int refreshTokenSeconds)
    {
        _seedFile = seedFile;
        Ecs = ecs;
        TokenSeconds = tokenSeconds;
        RefreshTokenSeconds = refreshTokenSeconds;
    }

    /// <summary>The seed data; read again whenever the seed file has changed, so editing it changes the server's data.</summary>
    public Seed Data
    {
        get
        {
            lock (_seedFile)
            {
                var written = File.GetLastWriteTimeUtc(_seedFile);
                if (_data == null || written != _seedWritten)
                {
                    var text = File.ReadAllText(_seedFile);
                    _data = JsonSerializer.Deserialize<Seed>(text, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    _data.Raw = System.Text.Json.Nodes.JsonNode.Parse(text).AsObject();
                    _seedWritten = written;
                }
                return _data;
            }
        }
    }

    // What the app has sent, kept apart from the seed: passwords and mails changed, read flags,
    // new absences, profile pictures, confirmed participations, push registrations, reset requests.
    public ConcurrentDictionary<string, string> Passwords { get; } = new();
    public ConcurrentDictionary<string, string> Mails { get; } = new();
    public ConcurrentDictionary<string, bool> ReadFlags { get; } = new();
    public ConcurrentDictionary<string, List<System.Text.Json.Nodes.JsonObject>> NewAbsences { get; } = new();
    public ConcurrentDictionary<string, byte[]> ProfileImages { get; } = new();
    public ConcurrentDictionary<string, bool> Participations { get; } = new();
    public ConcurrentDictionary<string, System.Text.Json.Nodes.JsonObject> PushRegistrations { get; } = new();
    public ConcurrentQueue<string> PasswordResets { get; } = new();

    public string PasswordOf(SeedUser user) => Passwords.TryGetValue(user.Id, out var password) ? password : user.Password;
    public bool Ecs { get; }
    public int TokenSeconds { get; }
    public int RefreshTokenSeconds { get; }

    public SeedUser FindUser(string userName) =>
        Data.Users.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));

    private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));

    /// <summary>Issues a fresh access and refresh token for the user.</summary>
    public (string Access, string Refresh) Issue(SeedUser user)
    {
        var access = NewToken();
        var refresh = NewToken();
        _accessTokens[access] = new Grant(user.Id, DateTimeOffset.UtcNow.AddSeconds(TokenSeconds));
        _refreshTokens[refresh] = new Grant(user.Id, DateTimeOffset.UtcNow.AddSeconds(RefreshTokenSeconds));
        return (access, refresh);
    }

    /// <summary>The user of a valid refresh token, which is used up; null when it is unknown or expired.</summary>
    public SeedUser Redeem(string refreshToken)
    {
        if (refreshToken == null || !_refreshTokens.TryRemove(refreshToken, out var grant) || grant.Expires < DateTimeOffset.UtcNow)
            return null;
        return Data.Users.FirstOrDefault(u => u.Id == grant.UserId);
    }

    /// <summary>The user whose valid bearer token the request carries, or null.</summary>
    public SeedUser Authenticate(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ") || !_accessTokens.TryGetValue(header.Substring(7), out var grant)
            || grant.Expires < DateTimeOffset.UtcNow)
            return null;
        return Data.Users.FirstOrDefault(u => u.Id == grant.UserId);
    }
}
