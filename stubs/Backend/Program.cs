// Stand-in for the app's Azure App Service, its video Logic App and API.Bible (not the real services): Mobile Apps
// tables at /tables/{Table}, custom APIs at /api/{Name} (community groups, guest wall, sign-up and credential sign-in,
// account, YouVersion ids), /.auth/login/{provider}, the Logic App trigger under /logicapp/ and the Bible API under
// /bibleapi/v1/. Rows live in Store; every answer is computed from what was stored or sent.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Backend;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using static Backend.Store;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://localhost:5080");
}
var app = builder.Build();
var store = new Store(Environment.GetEnvironmentVariable("BACKEND_DATA_FILE"));
var bibles = new Bibles(Environment.GetEnvironmentVariable("BACKEND_BIBLE_FILE") ?? Path.Combine(AppContext.BaseDirectory, "bibles.json"));
var blobBase = (Environment.GetEnvironmentVariable("BACKEND_BLOB_URL") ?? "http://127.0.0.1:10000/devstoreaccount1").TrimEnd('/');

var jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
IResult Json(JsonNode node, int status = 200) => Results.Text(node?.ToJsonString(jsonOptions) ?? "null", "application/json", Encoding.UTF8, status);
IResult Error(int status, string error, string message) => Json(new JsonObject { ["statusCode"] = status, ["error"] = error, ["message"] = message }, status);
string Caller(HttpContext ctx) => (string)store.Tokens[ctx.Request.Headers["X-ZUMO-AUTH"].ToString()];

async Task<JsonNode> Body(HttpRequest request)
{
    var text = await new StreamReader(request.Body).ReadToEndAsync();
    try
    {
        return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
    }
    catch (Exception)
    {
        return null;
    }
}

// A row as served: VideoDetail's like count comes from the Like table.
JsonObject Served(string table, JsonObject row)
{
    var copy = row.DeepClone().AsObject();
    if (Same(table, "VideoDetail"))
    {
        Set(copy, "Likes", store.Rows("Like").Count(l => Str(l, "VideoId") == Str(row, "id") && !Bool(l, "Removed")));
    }
    return copy;
}

string NewToken(string userId)
{
    // The session token is 64 random hex characters kept in Store.Tokens, and it never expires,
    // whereas App Service issues a signed JWT with an expiry.
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    store.Tokens[token] = userId;
    return token;
}

string Hash(string password, string salt) => Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(salt), 100000, HashAlgorithmName.SHA256, 32));

// A token the server did not issue is refused, as an expired session would be.
app.Use(async (ctx, next) =>
{
    var path = ctx.Request.Path;
    if ((path.StartsWithSegments("/tables") || path.StartsWithSegments("/api")) && ctx.Request.Headers.ContainsKey("X-ZUMO-AUTH"))
    {
        lock (store.Gate)
        {
            if (Caller(ctx) == null)
            {
                ctx.Response.StatusCode = 401;
            }
        }
        if (ctx.Response.StatusCode == 401)
        {
            await Error(401, "Unauthorized", "The authentication token is not valid.").ExecuteAsync(ctx);
            return;
        }
    }
    await next();
});

// Tables (Azure Mobile Apps shape).
app.MapGet("/tables/{table}", (string table, HttpRequest request) =>
{
    lock (store.Gate)
    {
        // Rows marked deleted are always left out, and no query parameter brings them back, unlike
        // Azure Mobile Apps with soft delete, where __includeDeleted=true returns them.
        var rows = store.Rows(table).Where(r => !Bool(r, "deleted")).Select(r => Served(table, r)).ToList();
        // Only the first $orderby key is used, so "Name desc, id" sorts by Name descending alone,
        // whereas OData applies every listed key in turn.
        var order = request.Query["$orderby"].ToString().Split(',')[0].Trim().Split(' ');
        if (order[0].Length > 0)
        {
            rows.Sort((a, b) => (order.Length > 1 && order[1] == "desc" ? -1 : 1) * Compare(Get(a, order[0]), Get(b, order[0])));
        }
        // $filter is never evaluated here: a request that carries one gets every undeleted row,
        // and its $skip and $top are ignored as well, whereas Azure Mobile Apps applies the filter
        // and then pages the result.
        if (string.IsNullOrEmpty(request.Query["$filter"]))
        {
            var skip = int.TryParse(request.Query["$skip"], out var s) ? s : 0;
            // Without $top every matching row comes back in one answer, whereas Azure Mobile Apps
            // caps each page at its configured page size.
            var top = int.TryParse(request.Query["$top"], out var t) ? t : int.MaxValue;
            rows = rows.Skip(skip).Take(top).ToList();
        }
        return Json(new JsonArray(rows.ToArray<JsonNode>()));
    }
});

app.MapGet("/tables/{table}/{id}", (string table, string id) =>
{
    lock (store.Gate)
    {
        var row = store.Find(table, id);
        return row == null ? Error(404, "Not Found", "The item does not exist.") : Json(Served(table, row));
    }
});

app.MapPost("/tables/{table}", async (string table, HttpRequest request) =>
{
    if (await Body(request) is not JsonObject row)
    {
        return Error(400, "Bad Request", "A JSON object is required.");
    }
    lock (store.Gate)
    {
        var existing = store.Find(table, Str(row, "id"));
        if (existing != null)
        {
            return Json(Served(table, existing), 409);
        }
        var inserted = Served(table, store.Insert(table, row));
        store.Save();
        return Json(inserted, 201);
    }
});

// If-Match carries the version the client last saw; a different stored version answers 412 with the server's row.
IResult Changed(string table, string id, HttpRequest request, Func<JsonObject, IResult> change)
{
    var row = store.Find(table, id);
    if (row == null)
    {
        return Error(404, "Not Found", "The item does not exist.");
    }
    var ifMatch = request.Headers.IfMatch.ToString().Trim('"');
    if (ifMatch.Length > 0 && ifMatch != "*" && ifMatch != Str(row, "version"))
    {
        return Json(Served(table, row), 412);
    }
    var result = change(row);
    store.Save();
    return result;
}

app.MapPatch("/tables/{table}/{id}", async (string table, string id, HttpRequest request) =>
{
    var changes = await Body(request) as JsonObject ?? new JsonObject();
    lock (store.Gate)
    {
        return Changed(table, id, request, row => Json(Served(table, Merge(row, changes))));
    }
});

app.MapDelete("/tables/{table}/{id}", (string table, string id, HttpRequest request) =>
{
    lock (store.Gate)
    {
        return Changed(table, id, request, row =>
        {
            store.Table(table).Remove(row);
            return Results.StatusCode(204);
        });
    }
});

// Sign-in with a provider token: a token this server issued keeps its user; any other token names a user of that provider.
app.MapPost("/.auth/login/{provider}", async (string provider, HttpRequest request) =>
{
    var sent = await Body(request) as JsonObject;
    var accessToken = Str(sent, "access_token") ?? Str(sent, "id_token") ?? Str(sent, "authorization_code");
    if (string.IsNullOrEmpty(accessToken))
    {
        return Error(401, "Unauthorized", "No " + provider + " token was sent.");
    }
    lock (store.Gate)
    {
        // The provider token is never checked with the provider, unlike App Service, which
        // validates it before signing the user in. A token this server issued maps back to its
        // user. Any other string becomes the lower-cased provider, a colon and the first 24 hex
        // characters of its SHA-256, so the same string always signs in the same user.
        var userId = (string)store.Tokens[accessToken]
            ?? provider.ToLowerInvariant() + ":" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(accessToken)))[..24].ToLowerInvariant();
        var token = NewToken(userId);
        store.Save();
        return Json(new JsonObject { ["authenticationToken"] = token, ["user"] = new JsonObject { ["userId"] = userId } });
    }
});

// Custom APIs: parameters from the query string, or from the JSON body.
app.Map("/api/{name}", async (string name, HttpContext ctx) =>
{
    var body = await Body(ctx.Request);
    var sent = body as JsonObject;
    string Arg(string key) => ctx.Request.Query.TryGetValue(key, out var v) ? v.ToString() : Str(sent, key);
    lock (store.Gate)
    {
        var result = Api(name.ToLowerInvariant(), Arg, sent, Caller(ctx));
        if (!HttpMethods.IsGet(ctx.Request.Method))
        {
            store.Save();
        }
        return result;
    }
});

IResult Api(string name, Func<string, string> arg, JsonObject sent, string caller)
{
    var groups = store.Table("CommunityGroup");
    var users = store.Rows("User").ToList();
    JsonObject Group(string id) => store.Find("CommunityGroup", id);
    JsonArray Members(JsonObject group) => (group["GroupMembers"] ??= new JsonArray()).AsArray();
    JsonObject Member(JsonObject group, JsonObject m) => Members(group).OfType<JsonObject>()
        .FirstOrDefault(x => (Str(m, "id") != null && Str(x, "id") == Str(m, "id")) || (Str(m, "id") == null && Str(x, "UserId") == Str(m, "UserId")));
    // A group as sent to the app: members carry the group's id and name and their user's names.
    JsonObject Dto(JsonObject group)
    {
        var dto = group.DeepClone().AsObject();
        Members(group);
        foreach (var m in dto["GroupMembers"].AsArray().OfType<JsonObject>())
        {
            Set(m, "CommunityGroupId", Str(group, "id"));
            Set(m, "CommunityGroupName", Str(group, "CommunityGroupName"));
            var user = users.FirstOrDefault(u => Str(u, "id") == Str(m, "UserId"));
            if (user != null)
            {
                Set(m, "UserName", Str(user, "Username"));
                Set(m, "FirstName", Str(user, "FirstName"));
                Set(m, "Surname", Str(user, "Surname"));
            }
        }
        return dto;
    }
    JsonObject AddMember(JsonObject group, JsonObject m)
    {
        var member = m.DeepClone().AsObject();
        Normalize(member);
        Set(member, "id", Str(member, "id") ?? Guid.NewGuid().ToString("N"));
        Set(member, "CommunityGroupId", Str(group, "id"));
        Stamp(member, true);
        Members(group).Add(member);
        return member;
    }
    JsonObject MemberDto(JsonObject group, JsonObject member) =>
        Dto(group)["GroupMembers"].AsArray().OfType<JsonObject>().First(x => Str(x, "id") == Str(member, "id")).DeepClone().AsObject();
    JsonObject AuthResult(string authId, string token, string error) => new JsonObject
    {
        ["AuthId"] = authId, ["AuthHeader"] = token == null ? null : "Bearer " + token, ["AuthToken"] = token, ["Error"] = error,
        ["authenticationToken"] = token, ["user"] = authId == null ? null : new JsonObject { ["userId"] = authId }
    };

    switch (name)
    {
        case "communitygrouplist":
            var userId = arg("userId");
            var search = arg("searchString");
            var found = groups.OfType<JsonObject>().Where(g => userId != null
                ? Members(g).OfType<JsonObject>().Any(m => Str(m, "UserId") == userId)
                : search != null && Bool(g, "ShowInSearch") && (Str(g, "CommunityGroupName") ?? "").Contains(search, StringComparison.OrdinalIgnoreCase));
            return Json(new JsonArray(found.Select(Dto).ToArray<JsonNode>()));
        case "communitygroup":
            var group = Group(arg("communityGroupId"));
            return group == null ? Error(404, "Not Found", "No such community group.") : Json(Dto(group));
        case "postnewcommunitygroup":
            if (string.IsNullOrWhiteSpace(Str(sent, "CommunityGroupName")))
            {
                return Error(400, "Bad Request", "CommunityGroupName is required.");
            }
            var members = (Get(sent, "GroupMembers") as JsonArray)?.OfType<JsonObject>().ToList();
            var created = sent.DeepClone().AsObject();
            Set(created, "GroupMembers", new JsonArray());
            Set(created, "id", null);
            store.Insert("CommunityGroup", created);
            members?.ForEach(m => AddMember(created, m));
            return Json(Dto(created));
        case "updatecommunitygroup":
            group = Group(Str(sent, "id"));
            if (group == null)
            {
                return Error(404, "Not Found", "No such community group.");
            }
            var sentMembers = (Get(sent, "GroupMembers") as JsonArray)?.OfType<JsonObject>().ToList();
            var changes = sent.DeepClone().AsObject();
            Set(changes, "GroupMembers", Members(group).DeepClone());
            Merge(group, changes);
            if (sentMembers != null)
            {
                var kept = sentMembers.Select(m => Member(group, m) is JsonObject old ? Merge(old.DeepClone().AsObject(), m) : null).ToList();
                Set(group, "GroupMembers", new JsonArray(kept.Where(k => k != null).ToArray<JsonNode>()));
                sentMembers.Where((m, i) => kept[i] == null).ToList().ForEach(m => AddMember(group, m));
            }
            return Json(Dto(group));
        case "deletecommunitygroup":
            group = Group(Str(sent, "id") ?? arg("communityGroupId"));
            return Json(group != null && groups.Remove(group));
        case "postnewcommunitygroupmember":
            group = Group(Str(sent, "CommunityGroupId"));
            if (group == null || string.IsNullOrEmpty(Str(sent, "UserId")))
            {
                return Error(404, "Not Found", "No such community group.");
            }
            var member = Members(group).OfType<JsonObject>().FirstOrDefault(m => Str(m, "UserId") == Str(sent, "UserId")) ?? AddMember(group, sent);
            return Json(MemberDto(group, member));
        case "updatecommunitygroupmember":
            group = Group(Str(sent, "CommunityGroupId"));
            member = group == null ? null : Member(group, sent);
            if (member == null)
            {
                return Error(404, "Not Found", "No such community group member.");
            }
            Merge(member, sent);
            return Json(MemberDto(group, member));
        case "deletecommunitygroupmember":
            group = Group(Str(sent, "CommunityGroupId"));
            member = group == null ? null : Member(group, sent);
            return Json(member != null && Members(group).Remove(member));
        case "guestvideodetail":
            var verse = arg("verseReference");
            var videos = store.Rows("VideoDetail").Where(v => Str(v, "VerseId") == verse && !Bool(v, "Flagged"))
                .OrderByDescending(v => Get(v, "createdAt"), System.Collections.Generic.Comparer<JsonNode>.Create(Compare)).Select(v => Served("VideoDetail", v));
            return Json(new JsonArray(videos.ToArray<JsonNode>()));
        case "signup":
            var username = arg("username");
            var email = arg("email");
            var password = arg("password");
            int code;
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(email))
            {
                code = 3;
            }
            else if (users.Any(u => Same(Str(u, "Email"), email) || Same(Str(u, "B2CEmail"), email)))
            {
                code = 0;
            }
            else if (users.Any(u => Same(Str(u, "Username"), username)))
            {
                code = 1;
            }
            else if (string.IsNullOrEmpty(password) || password.Length < 6)
            {
                code = 2;
            }
            else
            {
                var b2cId = Guid.NewGuid().ToString();
                var salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
                store.Credentials[b2cId] = new JsonObject { ["username"] = username, ["email"] = email, ["salt"] = salt, ["hash"] = Hash(password, salt) };
                store.Insert("User", new JsonObject
                {
                    ["B2CId"] = b2cId, ["B2CEmail"] = email, ["Email"] = email, ["Username"] = username,
                    ["FirstName"] = arg("firstName"), ["Surname"] = arg("surname"), ["CountryCode"] = arg("countryCode"),
                    ["AppLanguageCode"] = arg("appLanguageCode"), ["BibleId"] = arg("bibleId"),
                    ["IsDailyNotificationEnabled"] = false, ["IsContactEnabled"] = false, ["IsTester"] = false
                });
                code = 4;
            }
            return Json(new JsonObject { ["ResultCode"] = code });
        case "signin":
            var login = arg("username") ?? arg("email");
            var credential = store.Credentials.FirstOrDefault(c => Same(Str(c.Value.AsObject(), "username"), login) || Same(Str(c.Value.AsObject(), "email"), login));
            if (credential.Value == null)
            {
                return Json(AuthResult(null, null, "Username"));
            }
            var stored = credential.Value.AsObject();
            var ok = CryptographicOperations.FixedTimeEquals(Convert.FromBase64String(Str(stored, "hash")), Convert.FromBase64String(Hash(arg("password") ?? "", Str(stored, "salt"))));
            return Json(ok ? AuthResult(credential.Key, NewToken(credential.Key), null) : AuthResult(null, null, "Password"));
        case "dummyauth":
            return caller == null ? Error(401, "Unauthorized", "Sign in first.") : Json(new JsonObject { ["userId"] = caller });
        case "deleteaccount":
            if (caller == null)
            {
                return Error(401, "Unauthorized", "Sign in first.");
            }
            users.Where(u => Str(u, "B2CId") == caller).ToList().ForEach(u => store.Table("User").Remove(u));
            store.Credentials.Remove(caller);
            store.Tokens.Where(t => (string)t.Value == caller).Select(t => t.Key).ToList().ForEach(t => store.Tokens.Remove(t));
            return Json(true);
        case "bibleyvid":
            var yvId = bibles.YouVersionId(arg("dblId"));
            return yvId == null ? Results.NotFound("No YouVersion id for this Bible.") : Results.Text(yvId, "text/plain");
        default:
            return Error(404, "Not Found", "No API named " + name + ".");
    }
}

// The Logic App: an uploaded video's metadata becomes its VideoDetail row, every rendition pointing at the uploaded blob.
async Task<IResult> LogicApp(HttpRequest request)
{
    var meta = await Body(request) as JsonObject;
    var videoId = Str(meta, "VideoId");
    if (string.IsNullOrEmpty(videoId))
    {
        return Error(400, "Bad Request", "VideoId is required.");
    }
    var blob = blobBase + "/incoming/" + Uri.EscapeDataString(videoId);
    await Blobs.AllowPublicRead(blobBase, "incoming");
    lock (store.Gate)
    {
        var user = store.Rows("User").FirstOrDefault(u => Str(u, "id") == Str(meta, "UserId"));
        var row = new JsonObject
        {
            ["UserId"] = Str(meta, "UserId"), ["UserName"] = Str(user, "Username"), ["Filename"] = videoId, ["Flagged"] = false,
            ["PlayerUri"] = blob, ["HslUri"] = blob, ["GifUri"] = blob, ["ThumbUri"] = blob, ["AudioUri"] = blob, ["BrandedVideoFileUri"] = blob
        };
        foreach (var field in new[] { "LangugeId", "VerseId", "BibleVersionId", "Location_Country", "Location_CountryCode", "RecordedAt" })
        {
            row[field] = Get(meta, field)?.DeepClone();
        }
        var id = Path.GetFileNameWithoutExtension(videoId);
        var existing = store.Find("VideoDetail", id);
        if (existing != null)
        {
            Merge(existing, row);
        }
        else
        {
            row["id"] = id;
            store.Insert("VideoDetail", row);
        }
        store.Save();
        return Json(Served("VideoDetail", existing ?? row), 202);
    }
}
app.MapPost("/logicapp", LogicApp);
app.MapPost("/logicapp/{**path}", LogicApp);

// The Bible API.
app.MapGet("/bibleapi/v1/bibles", (string language) => Json(bibles.Library(language)));
// The api-key header is neither required nor checked, unlike API.Bible, which refuses requests
// without a valid key.
app.MapGet("/bibleapi/v1/bibles/{bibleId}/passages/{passageId}", (string bibleId, string passageId, HttpRequest request) =>
{
    var passage = bibles.Passage(bibleId, passageId, request.Query["include-verse-numbers"] != "false");
    return passage != null ? Json(passage)
        : Error(404, "Not Found", bibles.Holds(bibleId) ? "Passage " + passageId + " is not in this Bible." : "Bible " + bibleId + " not found.");
});

// The pages the app links to on this host: a shared video and the password change.
app.MapGet("/share/{videoId}", (string videoId) =>
{
    JsonObject video;
    lock (store.Gate)
    {
        video = store.Find("VideoDetail", videoId);
    }
    return video == null ? Results.NotFound() : Results.Content(
        $"<html><body><h1>{WebUtility.HtmlEncode(Str(video, "VerseId"))}</h1><p>{WebUtility.HtmlEncode(Str(video, "UserName"))}</p>"
        + $"<video controls src=\"{WebUtility.HtmlEncode(Str(video, "BrandedVideoFileUri"))}\"></video></body></html>", "text/html");
});
app.MapGet("/password/reset", () => Results.Content("<html><body><form method=\"post\"><input name=\"username\"/><input name=\"oldPassword\" type=\"password\"/>"
    + "<input name=\"newPassword\" type=\"password\"/><button>Change</button></form></body></html>", "text/html"));
app.MapPost("/password/reset", (HttpRequest request) =>
{
    var form = request.Form;
    lock (store.Gate)
    {
        var credential = store.Credentials.Select(c => c.Value.AsObject()).FirstOrDefault(c => Same(Str(c, "username"), form["username"]) || Same(Str(c, "email"), form["username"]));
        if (credential == null || Str(credential, "hash") != Hash(form["oldPassword"], Str(credential, "salt")) || form["newPassword"].ToString().Length < 6)
        {
            return Results.Redirect("/password/reset?error=1");
        }
        credential["hash"] = Hash(form["newPassword"], Str(credential, "salt"));
        store.Save();
        return Results.Redirect("/password/done");
    }
});
app.MapGet("/password/done", () => Results.Content("<html><body>Password changed.</body></html>", "text/html"));

app.Run();

static int Compare(JsonNode a, JsonNode b) => a is JsonValue x && b is JsonValue y && x.TryGetValue(out double p) && y.TryGetValue(out double q)
    ? p.CompareTo(q) : string.CompareOrdinal(a?.ToString(), b?.ToString());
