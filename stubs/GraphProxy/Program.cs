// Stand-in for the Microsoft identity platform (login.microsoftonline.com) and Microsoft Graph
// (graph.microsoft.com), reached as an HTTPS proxy: HTTPS_PROXY points .NET at it, and
// SSL_CERT_FILE at the CA that it makes at start, which signs a certificate for each tunnelled host.
// Start: GraphProxy PORT CA_PEM_PATH DIRECTORY_JSON CLIENT_ID CLIENT_SECRET
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

// Pages hold two items here, whereas Microsoft Graph's default page for users holds 100, so a
// handful of users already spans several pages.
const int PageSize = 2;
var port = int.Parse(args[0]);
var directory = JsonNode.Parse(File.ReadAllText(args[2]))!;
var clientId = args[3];
var clientSecret = args[4];
var tokens = new HashSet<string>();
var now = DateTimeOffset.UtcNow;

using var caKey = RSA.Create(2048);
var caRequest = new CertificateRequest("CN=Graph stand-in CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
using var ca = caRequest.CreateSelfSigned(now.AddDays(-1), now.AddYears(1));
File.WriteAllText(args[1], ca.ExportCertificatePem());

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"Graph stand-in listening on 127.0.0.1:{port}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Tunnel(client));
}

async Task Tunnel(TcpClient client)
{
    using (client)
    {
        try
        {
            var stream = client.GetStream();
            var connect = ReadHead(stream);
            if (connect == null || !connect[0].StartsWith("CONNECT ")) return;
            var host = connect[0].Split(' ')[1].Split(':')[0];
            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));

            using var ssl = new SslStream(stream);
            await ssl.AuthenticateAsServerAsync(Certificate(host));
            while (ReadHead(ssl) is { } head)
            {
                var length = head.Where(h => h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)).Select(h => int.Parse(h[15..])).FirstOrDefault();
                var body = new byte[length];
                ssl.ReadExactly(body);
                var (status, json) = Serve(host, head, Encoding.UTF8.GetString(body));
                var content = Encoding.UTF8.GetBytes(json);
                ssl.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {(HttpStatusCode)status}\r\nContent-Type: application/json\r\nContent-Length: {content.Length}\r\n\r\n"));
                ssl.Write(content);
            }
        }
        catch (Exception exception) when (exception is IOException or AuthenticationException)
        {
            Console.WriteLine($"Tunnel closed: {exception.Message}");
        }
    }
}

// The request line and the header lines, read byte by byte so that the body stays in the stream.
List<string>? ReadHead(Stream stream)
{
    var lines = new List<string>();
    var line = new StringBuilder();
    int b;
    while ((b = stream.ReadByte()) >= 0)
    {
        if (b == '\r') continue;
        if (b != '\n') { line.Append((char)b); continue; }
        if (line.Length == 0) return lines;
        lines.Add(line.ToString());
        line.Clear();
    }
    return null;
}

X509Certificate2 Certificate(string host)
{
    using var key = RSA.Create(2048);
    var request = new CertificateRequest($"CN={host}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var names = new SubjectAlternativeNameBuilder();
    names.AddDnsName(host);
    request.CertificateExtensions.Add(names.Build());
    using var certificate = request.Create(ca, now.AddDays(-1), now.AddDays(30), RandomNumberGenerator.GetBytes(8));
    using var withKey = certificate.CopyWithPrivateKey(key);
    return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null);
}

(int, string) Serve(string host, List<string> head, string body)
{
    var parts = head[0].Split(' ');
    var uri = new Uri($"https://{host}{parts[1]}");
    var path = uri.AbsolutePath.Trim('/').Split('/');

    if (host == "login.microsoftonline.com" && parts[0] == "POST" && uri.AbsolutePath.EndsWith("/oauth2/v2.0/token"))
    {
        var form = Form(body);
        if (form.GetValueOrDefault("client_id") != clientId || form.GetValueOrDefault("client_secret") != clientSecret || form.GetValueOrDefault("grant_type") != "client_credentials")
        {
            return (401, "{\"error\":\"invalid_client\"}");
        }
        // The token is random hex that is only looked up in the set and never expires, despite
        // expires_in; the Microsoft identity platform issues a signed JWT instead.
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        lock (tokens) tokens.Add(token);
        return (200, new JsonObject { ["token_type"] = "Bearer", ["expires_in"] = 3599, ["access_token"] = token }.ToJsonString());
    }

    // Only GET under v1.0 is served, and everything else gets 404, whereas Microsoft Graph also
    // serves beta and other methods.
    if (host != "graph.microsoft.com" || parts[0] != "GET" || path[0] != "v1.0") return (404, "{}");

    var authorization = head.FirstOrDefault(h => h.StartsWith("Authorization: Bearer ", StringComparison.OrdinalIgnoreCase));
    lock (tokens)
    {
        if (authorization == null || !tokens.Contains(authorization[22..])) return (401, "{\"error\":{\"code\":\"InvalidAuthenticationToken\"}}");
    }

    var users = directory["users"]!.AsArray();
    List<JsonNode> items;
    if (path is [_, "users"])
    {
        items = users.Select(u => u!.DeepClone()).ToList();
    }
    else if (path is [_, "groups", var groupId, "members"] && directory["groups"]!.AsArray().FirstOrDefault(g => (string?)g!["id"] == groupId) is { } group)
    {
        items = group["members"]!.AsArray().Select(id => Member((string)id!)).ToList();
    }
    else
    {
        return (404, "{\"error\":{\"code\":\"Request_ResourceNotFound\"}}");
    }

    // Here $skiptoken is a plain item offset, whereas Microsoft Graph's is an opaque string, so a
    // client must follow @odata.nextLink as given rather than build it.
    var skip = int.TryParse(Form(uri.Query.TrimStart('?')).GetValueOrDefault("$skiptoken"), out var s) ? s : 0;
    var page = new JsonObject { ["value"] = new JsonArray(items.Skip(skip).Take(PageSize).ToArray()) };
    if (skip + PageSize < items.Count)
    {
        page["@odata.nextLink"] = $"https://graph.microsoft.com/v1.0/{string.Join('/', path[1..])}?$skiptoken={skip + PageSize}";
    }
    return (200, page.ToJsonString());
}

// A group's member as Graph lists it: a user, or another group, marked with "@odata.type".
JsonNode Member(string id)
{
    if (directory["users"]!.AsArray().FirstOrDefault(u => (string?)u!["id"] == id) is { } user)
    {
        var member = user.DeepClone().AsObject();
        member.Insert(0, "@odata.type", "#microsoft.graph.user");
        return member;
    }
    var group = directory["groups"]!.AsArray().First(g => (string?)g!["id"] == id)!;
    return new JsonObject { ["@odata.type"] = "#microsoft.graph.group", ["id"] = id, ["displayName"] = (string?)group["displayName"] };
}

Dictionary<string, string> Form(string text) =>
    text.Split('&', StringSplitOptions.RemoveEmptyEntries)
        .Select(pair => pair.Split('=', 2))
        .ToDictionary(pair => WebUtility.UrlDecode(pair[0]), pair => WebUtility.UrlDecode(pair.Length > 1 ? pair[1] : ""));
