// Stand-in for the Azure AD B2C sign-in service: a plain ASP.NET Core app on https://127.0.0.1:5443 serving the
// authorize and token endpoints of a tenant's policies (https://127.0.0.1:5443/tfp/<tenant>/<policy>/oauth2/v2.0/...).
// Authorize signs in a walker held in users.json with no password page: the one whose email is the login_hint,
// else the first one, and redirects straight to redirect_uri with a code. A policy not listed in users.json is
// answered with an error on the redirect (a failed sign-in). The token endpoint swaps the code (or a refresh token)
// for an unsigned id token holding the walker's claims, client_info, and opaque access and refresh tokens.
// Its certificate is made for the run by make-cert.sh and given as Kestrel:Certificates:Default:Path/KeyPath.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls("https://127.0.0.1:5443");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

var usersFile = Path.Combine(AppContext.BaseDirectory, "users.json");
var grants = new ConcurrentDictionary<string, Grant>();

app.Use(async (ctx, next) =>
{
    Console.WriteLine($"[b2c] {ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString}");
    await next();
});

app.MapGet("/tfp/{tenant}/{policy}/oauth2/v2.0/authorize", (HttpContext ctx, string tenant, string policy) =>
{
    var q = ctx.Request.Query;
    var data = JsonNode.Parse(File.ReadAllText(usersFile), documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
    var answer = new Dictionary<string, string> { ["state"] = q["state"] };
    if (!data["policies"].AsArray().Any(p => string.Equals((string)p, policy, StringComparison.OrdinalIgnoreCase)))
    {
        answer["error"] = "invalid_request";
        answer["error_description"] = $"The policy '{policy}' does not exist in tenant '{tenant}'.";
    }
    else
    {
        var users = data["users"].AsArray();
        var user = users.FirstOrDefault(u => (string)u["email"] == q["login_hint"]) ?? users[0];
        var code = Guid.NewGuid().ToString("N");
        grants[code] = new Grant(user, tenant, policy, q["client_id"], q["nonce"]);
        answer["code"] = code;
    }
    return Results.Redirect(QueryHelpers.AddQueryString(q["redirect_uri"], answer));
});

app.MapPost("/tfp/{tenant}/{policy}/oauth2/v2.0/token", async (HttpContext ctx) =>
{
    var form = await ctx.Request.ReadFormAsync();
    var key = form["grant_type"] == "refresh_token" ? form["refresh_token"].ToString() : form["code"].ToString();
    if (!grants.TryRemove(key, out var g))
        return Results.BadRequest(new { error = "invalid_grant", error_description = "Unknown or used code or refresh token." });

    var user = g.User;
    var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    var claims = new JsonObject
    {
        ["iss"] = $"https://{ctx.Request.Host}/{g.Tenant}/v2.0/",
        ["sub"] = (string)user["oid"],
        ["aud"] = g.ClientId,
        ["exp"] = now + 3600,
        ["nbf"] = now,
        ["iat"] = now,
        ["auth_time"] = now,
        ["oid"] = (string)user["oid"],
        ["name"] = (string)user["name"],
        ["given_name"] = (string)user["given_name"],
        ["family_name"] = (string)user["family_name"],
        ["emails"] = new JsonArray((string)user["email"]),
        ["extension_TrailName"] = (string)user["trailName"],
        ["tfp"] = g.Policy,
        ["nonce"] = g.Nonce,
        ["ver"] = "1.0"
    };
    var refresh = Guid.NewGuid().ToString("N");
    grants[refresh] = g;
    var scope = string.Join(" ", form["scope"].ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries)
        .Where(s => s != "openid" && s != "offline_access" && s != "profile"));
    return Results.Json(new Dictionary<string, object>
    {
        ["token_type"] = "Bearer",
        ["scope"] = scope,
        ["expires_in"] = 3600,
        ["ext_expires_in"] = 3600,
        ["access_token"] = Guid.NewGuid().ToString("N"),
        ["refresh_token"] = refresh,
        ["id_token"] = $"{B64(new JsonObject { ["alg"] = "none", ["typ"] = "JWT" })}.{B64(claims)}.",
        ["client_info"] = B64(new JsonObject { ["uid"] = $"{user["oid"]}-{g.Policy.ToLowerInvariant()}", ["utid"] = g.Tenant })
    });
});

app.Run();

static string B64(JsonNode node) => WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(node.ToJsonString()));

record Grant(JsonNode User, string Tenant, string Policy, string ClientId, string Nonce);
