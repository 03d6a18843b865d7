// Stand-in for an Elasticsearch 7 node, for the tests and the example only: no Elasticsearch
// is served by the registries here. It speaks Elasticsearch's HTTP API for just the requests
// that EsLog sends through NEST 7.17 (product check, index exists/create, index a document,
// search with bool/term/match/match_phrase/range, sort, terms/filter/date_histogram
// aggregations, cat indices), keeps the documents in memory and computes every answer from them.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ConcreteCloud.Es.Stubs
{
    /// <summary>
    /// 内存中的 ES 7 替身，监听 http://127.0.0.1:{port}/
    /// </summary>
    public class EsStandIn : IDisposable
    {
        /// <summary>
        /// 一个索引：映射与文档
        /// </summary>
        private class Idx
        {
            public JObject props = new JObject();
            public List<(string id, JObject src)> docs = new List<(string, JObject)>();
            public string Type(string field) => (string)props[field]?["type"];
            public string Format(string field) => (string)props[field]?["format"];
        }

        private record Hit(string index, string id, JObject src, Idx idx);

        private class EsError : Exception
        {
            public int status;
            public string type;
            public EsError(int status, string type, string reason) : base(reason) { this.status = status; this.type = type; }
        }

        private readonly Dictionary<string, Idx> indices = new Dictionary<string, Idx>();
        private readonly HttpListener listener = new HttpListener();
        private int nextId;
        private static readonly Comparer<object> comparer = Comparer<object>.Create(Compare);

        /// <summary>
        /// 节点地址
        /// </summary>
        public string url { get; }

        /// <param name="port">0 取一个空闲端口</param>
        public EsStandIn(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            var node = new EsStandIn(args.Length > 0 ? int.Parse(args[0]) : 9200);
            Console.WriteLine("Elasticsearch stand-in listening on " + node.url);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose() => listener.Close();

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                int status;
                JToken body;
                try { (status, body) = Handle(ctx.Request); }
                catch (Exception e)
                {
                    var err = e as EsError ?? new EsError(400, "parse_exception", e.Message);
                    status = err.status;
                    body = new JObject { ["error"] = new JObject { ["type"] = err.type, ["reason"] = err.Message }, ["status"] = status };
                }
                var res = ctx.Response;
                res.StatusCode = status;
                res.Headers["X-Elastic-Product"] = "Elasticsearch";
                res.ContentType = "application/json; charset=UTF-8";
                var bytes = Encoding.UTF8.GetBytes(body?.ToString(Formatting.None) ?? "");
                res.ContentLength64 = ctx.Request.HttpMethod == "HEAD" ? 0 : bytes.Length;
                if (ctx.Request.HttpMethod != "HEAD") res.OutputStream.Write(bytes);
                res.Close();
            }
        }

        private (int, JToken) Handle(HttpListenerRequest req)
        {
            var parts = req.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            JObject body = null;
            using (var reader = new StreamReader(req.InputStream))
            {
                var text = reader.ReadToEnd();
                if (text.Trim().Length > 0)
                    body = JObject.Load(new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None });
            }
            string method = req.HttpMethod, name = parts[0];
            if (name == "")
                return (200, new JObject { ["name"] = "stand-in", ["cluster_name"] = "stand-in", ["version"] = new JObject { ["number"] = "7.17.5", ["build_flavor"] = "default" }, ["tagline"] = "You Know, for Search" });
            if (name == "_cat" && parts.Length > 1 && parts[1] == "indices")
                return (200, new JArray(Resolve(parts.Length > 2 ? parts[2] : "*").Select(i => new JObject { ["health"] = "green", ["status"] = "open", ["index"] = i, ["docs.count"] = indices[i].docs.Count.ToString() })));
            if (parts.Length == 1 && method == "HEAD")
                return (indices.ContainsKey(name) ? 200 : 404, null);
            if (parts.Length == 1 && method == "PUT")
            {
                if (indices.ContainsKey(name))
                    throw new EsError(400, "resource_already_exists_exception", "index [" + name + "] already exists");
                indices[name] = new Idx { props = (JObject)body?["mappings"]?["properties"] ?? new JObject() };
                return (200, new JObject { ["acknowledged"] = true, ["shards_acknowledged"] = true, ["index"] = name });
            }
            if (parts.Length == 2 && parts[1] == "_doc" && method == "POST")
                return (201, AddDoc(name, body));
            if (parts.Length == 2 && parts[1] == "_search")
                return (200, Search(name, body ?? new JObject(), req.QueryString["typed_keys"] == "true"));
            throw new EsError(400, "illegal_argument_exception", "unsupported request " + method + " " + req.Url.AbsolutePath);
        }

        /// <summary>
        /// 存入文档，值须符合映射类型
        /// </summary>
        private JObject AddDoc(string name, JObject doc)
        {
            if (!indices.TryGetValue(name, out var idx))
                indices[name] = idx = new Idx();
            foreach (var p in doc.Properties())
            {
                try { Norm(idx, p.Name, p.Value); }
                catch (Exception e) { throw new EsError(400, "mapper_parsing_exception", "failed to parse field [" + p.Name + "]: " + e.Message); }
            }
            var id = (++nextId).ToString("D20");
            idx.docs.Add((id, doc));
            return new JObject { ["_index"] = name, ["_type"] = "_doc", ["_id"] = id, ["_version"] = 1, ["result"] = "created" };
        }

        /// <summary>
        /// 索引名或含 * 的模式对应的索引
        /// </summary>
        private List<string> Resolve(string target)
        {
            if (!target.Contains('*'))
                return indices.ContainsKey(target) ? new List<string> { target } : throw new EsError(404, "index_not_found_exception", "no such index [" + target + "]");
            var re = new Regex("^" + Regex.Escape(target).Replace("\\*", ".*") + "$");
            return indices.Keys.Where(k => re.IsMatch(k)).OrderBy(k => k, StringComparer.Ordinal).ToList();
        }

        private JObject Search(string target, JObject body, bool typed)
        {
            var hits = Resolve(target).SelectMany(n => indices[n].docs.Select(d => new Hit(n, d.id, d.src, indices[n])))
                .Where(h => Matches(body["query"], h)).ToList();
            foreach (var sort in ((body["sort"] as JArray) ?? new JArray()).Reverse().Cast<JObject>())
            {
                var p = sort.Properties().First();
                Func<Hit, object> key = h => Norm(h.idx, p.Name, h.src[p.Name]);
                var order = (string)(p.Value is JObject o ? o["order"] : p.Value);
                // Here documents that lack the sort field go last in ascending order but first in
                // descending order. Elasticsearch puts missing values last in both orders by
                // default.
                hits = (order == "desc" ? hits.OrderByDescending(key, comparer) : hits.OrderBy(key, comparer)).ToList();
            }
            var result = new JObject
            {
                ["took"] = 1,
                ["timed_out"] = false,
                ["_shards"] = new JObject { ["total"] = 1, ["successful"] = 1, ["skipped"] = 0, ["failed"] = 0 },
                ["hits"] = new JObject
                {
                    ["total"] = new JObject { ["value"] = hits.Count, ["relation"] = "eq" },
                    ["hits"] = new JArray(hits.Take((int?)body["size"] ?? 10).Select(h => new JObject { ["_index"] = h.index, ["_type"] = "_doc", ["_id"] = h.id, ["_score"] = 1.0, ["_source"] = h.src }))
                }
            };
            if (body["aggs"] is JObject aggs)
                result["aggregations"] = Aggregate(aggs, hits, typed);
            return result;
        }

        private JObject Aggregate(JObject aggs, List<Hit> hits, bool typed)
        {
            var result = new JObject();
            foreach (var agg in aggs.Properties())
            {
                var def = (JObject)agg.Value;
                JObject value;
                string kind;
                if (def["filter"] is JObject filter)
                {
                    var sub = hits.Where(h => Matches(filter, h)).ToList();
                    value = def["aggs"] is JObject subAggs ? Aggregate(subAggs, sub, typed) : new JObject();
                    value.AddFirst(new JProperty("doc_count", sub.Count));
                    kind = "filter";
                }
                else if (def["terms"] is JObject terms)
                {
                    var field = (string)terms["field"];
                    kind = hits.Any(h => h.idx.Type(field) == "integer") ? "lterms" : "sterms";
                    var buckets = hits.Select(h => Norm(h.idx, field, h.src[field])).Where(k => k != null)
                        .GroupBy(k => k).Select(g => (key: g.Key, count: g.Count()))
                        .OrderByDescending(b => b.count).ThenBy(b => b.key, comparer)
                        .Take((int?)terms["size"] ?? 10);
                    value = new JObject
                    {
                        ["doc_count_error_upper_bound"] = 0,
                        ["sum_other_doc_count"] = 0,
                        ["buckets"] = new JArray(buckets.Select(b => new JObject { ["key"] = JToken.FromObject(b.key), ["doc_count"] = b.count }))
                    };
                }
                else if (def["date_histogram"] is JObject histogram)
                {
                    var field = (string)histogram["field"];
                    kind = "date_histogram";
                    // Buckets here are always one day wide, whatever interval the request names,
                    // whereas Elasticsearch's date_histogram uses the requested interval.
                    var days = hits.Select(h => Norm(h.idx, field, h.src[field])).OfType<DateTime>()
                        .GroupBy(d => d.Date).ToDictionary(g => g.Key, g => g.Count());
                    var buckets = new JArray();
                    if (days.Count > 0)
                        for (DateTime day = days.Keys.Min(), last = days.Keys.Max(); day <= last; day = day.AddDays(1))
                            buckets.Add(new JObject
                            {
                                ["key_as_string"] = day.ToString((string)histogram["format"] ?? "yyyy-MM-dd", CultureInfo.InvariantCulture),
                                ["key"] = (long)(day - DateTime.UnixEpoch).TotalMilliseconds,
                                ["doc_count"] = days.GetValueOrDefault(day)
                            });
                    value = new JObject { ["buckets"] = buckets };
                }
                else throw new EsError(400, "parsing_exception", "unsupported aggregation [" + agg.Name + "]");
                result[typed ? kind + "#" + agg.Name : agg.Name] = value;
            }
            return result;
        }

        /// <summary>
        /// 文档是否满足查询；无查询则全部满足
        /// </summary>
        private bool Matches(JToken query, Hit h)
        {
            if (query == null)
                return true;
            var clause = ((JObject)query).Properties().First();
            if (clause.Name == "bool")
                return new[] { "must", "filter" }.All(k => Clauses(clause.Value[k]).All(q => Matches(q, h)));
            var p = ((JObject)clause.Value).Properties().First();
            var arg = p.Value is JObject o && clause.Name != "range" ? o["value"] ?? o["query"] : p.Value;
            var actual = Norm(h.idx, p.Name, h.src[p.Name]);
            switch (clause.Name)
            {
                case "term":
                case "match":
                    // match compares the whole value exactly here, the same as term.
                    // Elasticsearch's match analyzes text fields and matches on any of their
                    // terms.
                    return Equals(actual, Norm(h.idx, p.Name, arg));
                case "match_phrase":
                    var words = Words(actual as string);
                    var phrase = Words((string)arg);
                    return Enumerable.Range(0, Math.Max(0, words.Count - phrase.Count + 1)).Any(i => words.Skip(i).Take(phrase.Count).SequenceEqual(phrase));
                case "range":
                    if (actual == null)
                        return false;
                    return ((JObject)arg).Properties().All(b =>
                    {
                        int c = Compare(actual, Norm(h.idx, p.Name, b.Value));
                        return b.Name == "gte" ? c >= 0 : b.Name == "gt" ? c > 0 : b.Name == "lte" ? c <= 0 : c < 0;
                    });
                default:
                    throw new EsError(400, "parsing_exception", "unknown query [" + clause.Name + "]");
            }
        }

        private static IEnumerable<JToken> Clauses(JToken list) => list == null ? Enumerable.Empty<JToken>() : list is JArray a ? a : new[] { list };

        /// <summary>
        /// 小写分词，每个汉字一词
        /// </summary>
        private static List<string> Words(string text) =>
            Regex.Matches((text ?? "").ToLowerInvariant(), @"\p{IsCJKUnifiedIdeographs}|[\w-[\p{IsCJKUnifiedIdeographs}]]+").Select(m => m.Value).ToList();

        /// <summary>
        /// 按映射类型取值：integer 为数，date 按映射格式解析，其余为字符串
        /// </summary>
        private static object Norm(Idx idx, string field, JToken v)
        {
            if (v == null || v.Type == JTokenType.Null)
                return null;
            var s = v.ToString();
            switch (idx.Type(field))
            {
                case "integer":
                    return (long)Convert.ToDecimal(s, CultureInfo.InvariantCulture);
                case "date":
                    var format = idx.Format(field);
                    if (format == null ? DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
                        : DateTime.TryParseExact(s, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                        return d;
                    throw new EsError(400, "parse_exception", "failed to parse date field [" + s + "] with format [" + format + "]");
                default:
                    return s;
            }
        }

        private static int Compare(object a, object b) =>
            a == null ? (b == null ? 0 : 1) : b == null ? -1 : a is string sa ? string.CompareOrdinal(sa, (string)b) : ((IComparable)a).CompareTo(b);
    }
}
