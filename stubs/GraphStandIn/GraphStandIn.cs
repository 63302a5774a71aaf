// Stand-in for the part of Microsoft Graph v1.0 that the kiosk's GraphApiHelper calls (a server that
// cannot be had here). It listens on this machine, keeps what it is sent and answers from that:
// users and their photos, groups with their members, each group's root site with its lists and
// list items, chats and their messages, and chat subscriptions. It honours the $filter forms the
// kiosk sends ("a eq 'x'", "fields/a eq null", "fields/a ge 'date'", joined by "and" / "or"). It
// starts empty or from a JSON file of users and groups:
// { "users": [ { "id", "displayName", "userPrincipalName", "mail", "jobTitle" } ],
//   "photos": { "<userId>": "<base64>" },
//   "groups": [ { "id", "displayName", "members": [ "<userId>" ],
//                 "site": { "id", "name", "lists": [ { "id", "displayName", "items": [ { "id", "fields": { } } ] } ] } } ] }
// Requests without a bearer token are refused with 401.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GraphStandIn
{
    public sealed class GraphServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();
        private JObject _data = Empty();
        private int _nextId = 1;

        /// <summary>The base address to use in place of https://graph.microsoft.com/v1.0/.</summary>
        public string BaseAddress { get; }

        public GraphServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Serves plain HTTP on the loopback address, whereas Graph is served over HTTPS.
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            BaseAddress = $"http://127.0.0.1:{port}/v1.0/";
            _listener.Start();
            _ = Task.Run(ServeAsync);
        }

        private static JObject Empty() => new JObject
        {
            ["users"] = new JArray(), ["photos"] = new JObject(), ["groups"] = new JArray(),
            ["chats"] = new JArray(), ["subscriptions"] = new JArray(),
        };

        /// <summary>Replaces everything held with the content of a JSON file (see the top of this file).</summary>
        public void Load(string path)
        {
            var loaded = JObject.Parse(File.ReadAllText(path));
            lock (_lock)
            {
                _data = Empty();
                foreach (var property in loaded.Properties())
                    _data[property.Name] = property.Value;
            }
        }

        /// <summary>A copy of everything held, for reading what the kiosk has sent.</summary>
        public JObject Snapshot()
        {
            lock (_lock) return (JObject)_data.DeepClone();
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { await HandleAsync(context); }
                catch (Exception ex) { await ReplyAsync(context.Response, 500, new JObject { ["error"] = new JObject { ["message"] = ex.Message } }); }
            }
        }

        private async Task HandleAsync(HttpListenerContext context)
        {
            var request = context.Request;
            string auth = request.Headers["Authorization"] ?? "";
            // Any non-empty bearer token is accepted; Graph validates the token and answers 401 to
            // an invalid one.
            if (!auth.StartsWith("Bearer ") || auth.Length <= "Bearer ".Length)
            {
                await ReplyAsync(context.Response, 401, new JObject { ["error"] = new JObject { ["code"] = "InvalidAuthenticationToken" } });
                return;
            }
            string body = await new StreamReader(request.InputStream, Encoding.UTF8).ReadToEndAsync();
            string path = Uri.UnescapeDataString(request.Url!.AbsolutePath);
            if (!path.StartsWith("/v1.0/"))
            {
                await ReplyAsync(context.Response, 404, null);
                return;
            }
            var segments = path.Substring("/v1.0/".Length).Split('/', StringSplitOptions.RemoveEmptyEntries);
            var query = ParseQuery(request.Url.Query);

            object? result;
            int status;
            lock (_lock)
                (status, result) = Route(request.HttpMethod, segments, query, body);
            if (result is byte[] bytes)
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = "image/jpeg";
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
            else
            {
                await ReplyAsync(context.Response, status, (JToken?)result);
            }
        }

        private static async Task ReplyAsync(HttpListenerResponse response, int status, JToken? json)
        {
            response.StatusCode = status;
            if (json != null)
            {
                response.ContentType = "application/json";
                var bytes = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
                await response.OutputStream.WriteAsync(bytes);
            }
            response.Close();
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>();
            foreach (var part in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? part : part.Substring(0, eq)).TrimStart('$');
                result[key] = eq < 0 ? "" : Uri.UnescapeDataString(part.Substring(eq + 1).Replace('+', ' '));
            }
            return result;
        }

        private static (int, object?) NotFound() => (404, new JObject { ["error"] = new JObject { ["code"] = "itemNotFound" } });

        private static JObject Collection(IEnumerable<JToken> values) => new JObject { ["value"] = new JArray(values) };

        /// <summary>
        /// Ids here are sequential numbers, not the GUID-style ids that Graph gives.
        /// </summary>
        private string NewId() => (_nextId++).ToString(CultureInfo.InvariantCulture);

        private (int, object?) Route(string method, string[] s, Dictionary<string, string> query, string body)
        {
            query.TryGetValue("filter", out var filter);
            var users = (JArray)_data["users"]!;
            var groups = (JArray)_data["groups"]!;
            switch (method, s.Length, s.ElementAtOrDefault(0))
            {
                case ("GET", 1, "users"):
                    return (200, Collection(users.Where(u => Matches(u, filter)).Select(u => Select(u, query))));
                case ("GET", 4, "users") when s[2] == "photo" && s[3] == "$value":
                    var photo = (string?)_data["photos"]![s[1]];
                    return photo == null ? NotFound() : (200, Convert.FromBase64String(photo));
                case ("GET", 1, "groups"):
                    // Only id and displayName are returned, and $select is ignored, whereas Graph
                    // returns the groups' other properties too.
                    return (200, Collection(groups.Where(g => Matches(g, filter)).Select(g => new JObject { ["id"] = g["id"], ["displayName"] = g["displayName"] })));
                case ("GET", 3, "groups") when s[2] == "members":
                {
                    var group = Find(groups, s[1]);
                    if (group == null) return NotFound();
                    var memberIds = group["members"]!.Values<string>().ToList();
                    return (200, Collection(users.Where(u => memberIds.Contains((string?)u["id"]) && Matches(u, filter)).Select(u => Select(u, query))));
                }
                case ("GET", 4, "groups") when s[2] == "sites" && s[3] == "root":
                {
                    var site = Find(groups, s[1])?["site"];
                    return site == null ? NotFound() : (200, new JObject { ["id"] = site["id"], ["name"] = site["name"] });
                }
                case ("GET", 5, "groups") when s[2] == "sites" && s[4] == "lists":
                {
                    var site = Find(groups, s[1])?["site"];
                    if (site == null || (string?)site["id"] != s[3]) return NotFound();
                    return (200, Collection(site["lists"]!.Where(l => Matches(l, filter))
                        .Select(l => new JObject { ["id"] = l["id"], ["name"] = l["displayName"], ["displayName"] = l["displayName"] })));
                }
                case ("GET", 5, "sites") when s[2] == "lists" && s[4] == "items":
                {
                    var list = FindList(s[1], s[3]);
                    if (list == null) return NotFound();
                    // Items always come with their fields, whereas Graph includes fields only when
                    // expand=fields is requested.
                    return (200, Collection(list["items"]!.Where(i => Matches(i, filter)).Select(i => i.DeepClone())));
                }
                case ("POST", 5, "sites") when s[2] == "lists" && s[4] == "items":
                {
                    var list = FindList(s[1], s[3]);
                    if (list == null) return NotFound();
                    var sent = JObject.Parse(body);
                    string id = NewId();
                    var fields = (JObject?)sent["fields"] ?? new JObject();
                    fields["id"] = id;
                    var item = new JObject { ["id"] = id, ["fields"] = fields };
                    ((JArray)list["items"]!).Add(item);
                    return (201, item.DeepClone());
                }
                case ("PATCH", 7, "sites") when s[2] == "lists" && s[4] == "items" && s[6] == "fields":
                {
                    var item = FindList(s[1], s[3])?["items"]!.FirstOrDefault(i => (string?)i["id"] == s[5]);
                    if (item == null) return NotFound();
                    var fields = (JObject)item["fields"]!;
                    foreach (var property in JObject.Parse(body).Properties())
                        fields[property.Name] = property.Value;
                    return (200, fields.DeepClone());
                }
                case ("POST", 1, "chats"):
                {
                    var sent = JObject.Parse(body);
                    var members = sent["members"]!.Select(m => MemberId((string)m["user@odata.bind"]!)).OrderBy(m => m).ToList();
                    var chats = (JArray)_data["chats"]!;
                    // An existing chat with the same type and members is reused for any chat type.
                    // Graph does this only for one-on-one chats and creates a new group chat on
                    // every request.
                    var chat = chats.FirstOrDefault(c => (string?)c["chatType"] == (string?)sent["chatType"]
                                                         && c["members"]!.Values<string>().SequenceEqual(members));
                    if (chat == null)
                    {
                        chat = new JObject { ["id"] = NewId(), ["chatType"] = sent["chatType"], ["members"] = new JArray(members), ["messages"] = new JArray() };
                        chats.Add(chat);
                        return (201, new JObject { ["id"] = chat["id"], ["chatType"] = chat["chatType"] });
                    }
                    return (200, new JObject { ["id"] = chat["id"], ["chatType"] = chat["chatType"] });
                }
                case ("POST", 3, "chats") when s[2] == "messages":
                {
                    var chat = Find((JArray)_data["chats"]!, s[1]);
                    if (chat == null) return NotFound();
                    // Only the body is kept, whereas Graph also records the sender, the creation
                    // time and other message properties.
                    var message = new JObject { ["id"] = NewId(), ["body"] = JObject.Parse(body)["body"] };
                    ((JArray)chat["messages"]!).Add(message);
                    return (201, message.DeepClone());
                }
                case ("GET", 1, "subscriptions"):
                    return (200, Collection(_data["subscriptions"]!.Select(x => x.DeepClone())));
                case ("POST", 1, "subscriptions"):
                {
                    var subscription = JObject.Parse(body);
                    // The subscription is stored as sent, without the notification URL validation
                    // or expiry checks that Graph performs.
                    subscription["id"] = NewId();
                    ((JArray)_data["subscriptions"]!).Add(subscription);
                    return (201, subscription.DeepClone());
                }
                case ("PATCH", 2, "subscriptions"):
                {
                    var subscription = Find((JArray)_data["subscriptions"]!, s[1]);
                    if (subscription == null) return NotFound();
                    foreach (var property in JObject.Parse(body).Properties())
                        subscription[property.Name] = property.Value;
                    return (200, subscription.DeepClone());
                }
                case ("DELETE", 2, "subscriptions"):
                {
                    var subscription = Find((JArray)_data["subscriptions"]!, s[1]);
                    if (subscription == null) return NotFound();
                    subscription.Remove();
                    return (204, null);
                }
            }
            return (400, new JObject { ["error"] = new JObject { ["code"] = "BadRequest", ["message"] = $"{method} {string.Join('/', s)} is not served here" } });
        }

        private static JToken? Find(JArray array, string id) => array.FirstOrDefault(x => (string?)x["id"] == id);

        private JToken? FindList(string siteId, string listId) =>
            _data["groups"]!.Select(g => g["site"]).FirstOrDefault(site => (string?)site?["id"] == siteId)?["lists"]!
                .FirstOrDefault(l => (string?)l["id"] == listId);

        /// <summary>"https://graph.microsoft.com/v1.0/users('id')" gives "id".</summary>
        private static string MemberId(string bind)
        {
            int start = bind.IndexOf("('", StringComparison.Ordinal) + 2;
            return bind.Substring(start, bind.IndexOf("')", start, StringComparison.Ordinal) - start);
        }

        private static JToken Select(JToken entity, Dictionary<string, string> query)
        {
            if (!query.TryGetValue("select", out var select))
                return entity.DeepClone();
            var names = select.Split(',');
            return new JObject(((JObject)entity).Properties().Where(p => names.Contains(p.Name)).Select(p => new JProperty(p.Name, p.Value)));
        }

        /// <summary>An OData filter of "and" / "or" joined comparisons; "and" binds tighter.</summary>
        private static bool Matches(JToken entity, string? filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
                return true;
            return filter.Split(" or ").Any(any => any.Split(" and ").All(clause => Compare(entity, clause.Trim())));
        }

        private static bool Compare(JToken entity, string clause)
        {
            var parts = clause.Split(' ', 3);
            if (parts.Length != 3)
                throw new FormatException("Unsupported filter clause: " + clause);
            JToken? value = entity;
            foreach (var name in parts[0].Split('/'))
                value = value?[name];
            string? actual = value == null || value.Type == JTokenType.Null ? null
                : value.Type == JTokenType.Date ? ((DateTime)value).ToString("o", CultureInfo.InvariantCulture) : (string?)value;
            string literal = parts[2];
            if (literal == "null")
                return parts[1] == "eq" ? actual == null : actual != null;
            literal = literal.Trim('\'').Replace("''", "'");
            switch (parts[1])
            {
                case "eq":
                    return string.Equals(actual, literal, StringComparison.OrdinalIgnoreCase);
                case "ge":
                    return actual != null && DateTime.Parse(actual, CultureInfo.InvariantCulture) >= DateTime.Parse(literal, CultureInfo.InvariantCulture);
                default:
                    throw new FormatException("Unsupported filter operator: " + parts[1]);
            }
        }
    }
}
