// Stand-in for the provider's web service, written from what the app's client sends. Options:
// --generation classic|ecs (default classic), --seed FILE, --token-seconds N (access token
// lifetime, default 3600), --refresh-token-seconds N (default 1209600), and ASP.NET's --urls.
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var config = builder.Configuration;
var ecs = string.Equals(config["generation"], "ecs", StringComparison.OrdinalIgnoreCase);
var store = new Store(config["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"), ecs,
    int.Parse(config["token-seconds"] ?? "3600"), int.Parse(config["refresh-token-seconds"] ?? "1209600"));
builder.Services.AddSingleton(store);

var app = builder.Build();
var plain = new JsonSerializerOptions { PropertyNamingPolicy = null };
IResult Json(object value) => Results.Json(value, plain);

// Token endpoint: classic authv2/esauth/token, ECS auth/connect/token (IdentityServer style).
app.MapPost(ecs ? "/auth/connect/token" : "/authv2/esauth/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var user = form["grant_type"].ToString() switch
    {
        "password" => store.FindUser(form["username"]) is { } u && store.PasswordOf(u) == form["password"] ? u : null,
        "refresh_token" => store.Redeem(form["refresh_token"]),
        _ => null
    };
    // Every failure gives invalid_grant with status 400, an unknown or missing grant_type
    // included, whereas OAuth 2.0 answers a grant type the server does not support with
    // unsupported_grant_type.
    if (user == null)
        return Results.Json(new { error = "invalid_grant" }, plain, statusCode: 400);
    var (access, refresh) = store.Issue(user);
    return ecs
        ? Json(new { access_token = access, expires_in = store.TokenSeconds, token_type = "Bearer", refresh_token = refresh, refresh_token_lifetime = store.RefreshTokenSeconds })
        : Json(new { access_token = access, expires_in = store.TokenSeconds, token_type = "bearer", refresh_token = refresh, refresh_token_expires_in = store.RefreshTokenSeconds / 60 });
});

// The discovery document holds only the issuer and the token endpoint, whereas OpenID Connect
// Discovery also requires the key set URI and the supported response types, subject types and
// signing algorithms.
if (ecs)
    app.MapGet("/auth/.well-known/openid-configuration", (HttpRequest request) =>
        Json(new { issuer = $"{request.Scheme}://{request.Host}/auth", token_endpoint = $"{request.Scheme}://{request.Host}/auth/connect/token" }));

// The user behind a user name: classic under authv2/api, ECS under api.
app.MapGet(ecs ? "/api/users/GetUserByName" : "/authv2/api/users/GetUserByName", (HttpRequest request, string username) =>
{
    if (store.Authenticate(request) == null)
        return Results.Unauthorized();
    var user = store.FindUser(username);
    if (user == null)
        return Results.NotFound();
    return ecs
        ? Json(new { id = user.Id, name = user.UserName, contactId = user.ContactId, changePassword = user.ChangePassword, isAdUser = user.IsAdUser, eMail_Verifizierung = store.Mails.GetValueOrDefault(user.Id, user.EMailVerification), contactAdressExistent = user.ContactAdressExistent, contactAdress = user.ContactAdress })
        : Json(new { id = user.Id, userName = user.UserName, kontaktId = user.ContactId, kennwortMussGeaendertWerden = user.ChangePassword, isActiveDirectory = user.IsAdUser, eMail_Verifizierung = store.Mails.GetValueOrDefault(user.Id, user.EMailVerification), contactAdressExistent = user.ContactAdressExistent, contactAdress = user.ContactAdress });
});

var api = app.MapGroup(ecs ? "/api" : "/wsv2");
api.MapGet("/KompatibilitaetInfo", () => ecs
    ? Json(new { aktuelleApiVersion = store.Data.ApiVersion })
    : Json(new { AktuelleApiVersion = store.Data.ApiVersion }));
Api.Map(app, api, store);

app.Run();
