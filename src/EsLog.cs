/*
 * Writes application logs, user menu-access records and technician operation records to
 * Elasticsearch and reads them back as lists and counts. Log entries go to one index per day,
 * named from a base key plus the date as yyyy-MM-dd. The base key is the project key when
 * project_type is "1". Access and technician records each go to a single fixed index. Every add
 * method first creates its target index with an explicit field mapping if the index does not exist
 * yet, then indexes the document through the low-level client and waits for the response body.
 * Searches use the NEST query builders, while the two statistics methods post hand-built JSON and
 * pick bucket keys and counts out of the raw response.
 */
using Elasticsearch.Net;
using ConcreteCloud.Es.Dto;
using ConcreteCloud.Es.Model;
using Nest;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Globalization;

namespace ConcreteCloud.Es.Log
{
    /// <summary>
    /// ES日志记录
    /// </summary>
    public class EsLog : IEsLog
    {
        /// <summary>
        /// Shared by every method. The three search methods call SetNestClentIndexName with their
        /// index name just before searching and pass no index to Search itself.
        /// </summary>
        private ElasticsearchClient client;
        /// <summary>
        /// Set only in the constructor, so every daily log index name and every access_time, year,
        /// month, day and hour value this instance produces comes from the moment of construction,
        /// not the moment of the call. An instance kept past midnight keeps writing to the earlier
        /// day's index.
        /// </summary>
        private DateTime currDate;
        //默认索引
        private string index_key = "concrete_cloud.log";
        /// <summary>
        /// Used instead of index_key whenever a project_type equals "1"; any other value, including
        /// null or empty, falls back to index_key. Both get a ".yyyy-MM-dd" suffix for the daily
        /// indices.
        /// </summary>
        private string index_project_key = "concrete_cloud.project.log";

        //用户访问
        private string access_key = "concrete_cloud.access.log";

        //技术员
        private string devops_key = "concrete_cloud.devops.log";

        /// <summary>
        /// All arguments default to empty strings and go straight to the client. project_type only
        /// chooses which of the two daily log index names the client is built with.
        /// </summary>
        public EsLog(string url = "", string user = "", string pwd = "", string project_type = "0")
        {
            currDate = DateTime.Now;
            // The client is given the same daily log index name that AddLogMessage builds, worked
            // out from currDate, so currDate is set before this call for that name to carry
            // the current day.
            client = new ElasticsearchClient(url, GetLogIndexName(project_type), user, pwd);

        }

        /// <summary>
        /// 错误消息
        /// </summary>
        /// <param name="message"></param>
        public void LogError(LogInfoDto message)
        {
            // init copies no type, so the level set here is the only one the stored entry carries.
            var mes = init(message);
            mes.type = LogType.error;
            AddLogMessage(mes);
        }


        /// <summary>
        /// 一般记录
        /// </summary>
        /// <param name="message"></param>
        public void LogInfo(LogInfoDto message)
        {
            // Same path as LogError, differing only in the level stored; LogWarn below does the
            // same with warn.
            var mes = init(message);
            mes.type = LogType.info;
            AddLogMessage(mes);
        }

        /// <summary>
        /// 警告记录
        /// </summary>
        /// <param name="message"></param>
        public void LogWarn(LogInfoDto message)
        {
            var mes = init(message);
            mes.type = LogType.warn;
            AddLogMessage(mes);
        }

        /// <summary>
        /// 类型组装
        /// </summary>
        /// <param name="input"></param>
        private LogMessage init(LogInfoDto input)
        {
            // create_time is formatted with the invariant culture in exactly the yyyy-MM-dd
            // HH:mm:ss pattern that LogInfoMap declares for the field, so the two must change
            // together or Elasticsearch cannot parse the value in a new daily index. project_type
            // is copied through and later picks the daily index in AddLogMessage.
            return new LogMessage
            {
                is_statistics = input.is_statistics,
                content = input.content,
                create_time = input.create_time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                tag = input.tag,
                user_id = input.user_id,
                user_name = input.user_name,
                tenant_id=input.tenant_id,
                tenant_name =input.tenant_name,
                project_id = input.project_id,
                project_type = input.project_type,
            };
        }

        /// <summary>
        /// 按索引查询日志
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public List<LogMessage> GetLogByIndex(LogSearchDto input)
        {
            // The query date picks a single daily index, so only logs written on that day are
            // searched; any time of day on input.date maps to the same prefix plus yyyy-MM-dd
            // suffix.
            string index_name = index_key + "." + input.date.ToString("yyyy-MM-dd");
            if (input.project_type == "1")
            {
                index_name = index_project_key + "." + input.date.ToString("yyyy-MM-dd");
            }
            // The Search call below names no index, so the name is handed to the client first and
            // these two calls must stay in this order.
            client.SetNestClentIndexName(index_name);

            // At most 200 hits come back, oldest first by create_time (see CreateSearchRequest);
            // the loop copies them into a new list.
            ISearchResponse<LogMessage> searchResponse = client.NestClent.Search<LogMessage>(CreateSearchRequest(input));
            List<LogMessage> list = new List<LogMessage>();
            foreach (var document in searchResponse.Documents)
            {
                list.Add(document);
            }

            return list;
        }

        /// <summary>
        /// 搜索条件
        /// </summary>
        /// <returns></returns>
        private Func<SearchDescriptor<LogMessage>, ISearchRequest> CreateSearchRequest(LogSearchDto where)
        {
            //这是一个集合，装着要放到must[]节点中的过滤器
            List<Func<QueryContainerDescriptor<LogMessage>, QueryContainer>> mustFilters = new List<Func<QueryContainerDescriptor<LogMessage>, QueryContainer>>();
            // Each condition is added only when its input is set: type must be positive, and
            // tenant_id or project_id non-empty. An unset field narrows nothing.
            if (where.type>0)
                //类型不修改
                mustFilters.Add(t => t.Term(f => f.type, where.type));

            if (!string.IsNullOrEmpty(where.tenant_id))
                mustFilters.Add(t => t.Term(f => f.tenant_id, where.tenant_id));

            if (!string.IsNullOrEmpty(where.project_id))
                mustFilters.Add(t => t.Term(f => f.project_id, where.project_id));

            //这是一个集合，装着要放到must[]节点中的搜索器
            var mustQuerys = new List<Func<QueryContainerDescriptor<LogMessage>, QueryContainer>>();
            // search_name is matched as a phrase against the analysed content text, so its words
            // must appear together and in the same order.
            if (!string.IsNullOrEmpty(where.search_name))
                mustQuerys.Add(t => t.MatchPhrase(f => f.Field(fd => fd.content).Query(where.search_name)));

            // The phrase match goes in must, where it affects scoring, while the exact-value terms
            // sit inside filter, which only includes or excludes documents. The 200 cap and the
            // ascending create_time sort apply to every search.
            return r => r.Size(200)
            .Query(q => q.Bool(b => b.Must(mustQuerys).Filter(f => f.Bool(fb => fb.Must(mustFilters))))).Sort(a => a.Ascending(new Field("create_time")));
        }

        /// <summary>
        /// 按天计算日志数量
        /// </summary>
        /// <param name="project_type"></param>
        /// <returns></returns>
        public List<LogIndexStatistics> GetIndexInfoByIndex(string project_type = "0")
        {
            // Lists the document count of every existing daily index under one prefix, one record
            // per day.
            string logname = index_key;
            if (project_type == "1")
            {
                logname = index_project_key;
            }
            // The wildcard after the dot covers every daily suffix of the chosen prefix.
            string key = logname + ".*";

            var response = client.NestClent.Cat.Indices(r => r.Index(Indices.Parse(key)));
            List<LogIndexStatistics> list = new List<LogIndexStatistics>();
            foreach (var item in response.Records)
            {
                LogIndexStatistics obj = new LogIndexStatistics();
                // Stripping the prefix and its dot leaves the yyyy-MM-dd suffix, which
                // Convert.ToDateTime parses with the current culture. An index whose remainder is
                // not a date makes this call throw.
                obj.date = Convert.ToDateTime(item.Index.Replace(logname + ".", ""));
                obj.count = item.DocsCount;
                list.Add(obj);
            }
            return list;
        }


        /// <summary>
        /// Counts one day's statistics-flagged log entries per tag and returns one entry per tag,
        /// with the tag as key and its document count as value, both as strings.
        /// </summary>
        public List<LogStatistics> GetAggByIndex(LogSearchDto where)
        {
            // Plain anonymous objects serialized into the bool filter array. They carry the same
            // three optional conditions as CreateSearchRequest, without the content phrase.
            ArrayList mustFilters = new ArrayList();
            if (where.type > 0)
                //类型不修改
                mustFilters.Add(new { term = new { type = where.type } });

            if (!string.IsNullOrEmpty(where.tenant_id))
                mustFilters.Add(new { term = new { tenant_id = where.tenant_id } });

            if (!string.IsNullOrEmpty(where.project_id))
                mustFilters.Add(new { term = new { project_id = where.project_id } });

            // size 0 returns no hits, only aggregations. The outer aggregation "group" keeps
            // documents whose is_statistics is 1. Its sub-aggregation is named histogram but is a
            // terms aggregation, and it buckets those documents by tag.
            var searchData = new
            {
                size = 0,
                query = new
                {
                    @bool = new
                    {
                        filter = mustFilters
                    }
                },
                aggs = new
                {
                    group = new
                    {
                        filter = new
                        {
                            match = new
                            {
                                is_statistics = 1
                            }
                        },
                        aggs = new
                        {
                            histogram = new
                            {
                                terms = new
                                {
                                    field = "tag"
                                }
                            }
                        }
                    }
                }
            };


            // Only the one daily index for where.date is searched, under the same prefix choice as
            // the other methods.
            string url = index_key + ".{0}/_search";
            if (where.project_type == "1")
            {
                url = index_project_key + ".{0}/_search";
            }
            url = String.Format(url, where.date.ToString("yyyy-MM-dd"));
            // The JSON body is sent with a GET request, and the raw response text is kept for the
            // token walk below.
            var response = client.LowlevelClient.DoRequest<StringResponse>(Elasticsearch.Net.HttpMethod.GET, url, PostData.Serializable(searchData));
            var searchResponse = response.Body;


            // JObject.Parse throws if the body is not a JSON object.
            JToken token = ReadJSON(searchResponse);
            JsonReader safeRead = token.CreateReader();

            List<LogStatistics> list = new List<LogStatistics>();
            string _key = "";
            // The reader walks every token of the response depth first. A tag bucket yields paths
            // like aggregations.group.histogram.buckets[0].key and then
            // aggregations.group.histogram.buckets[0].doc_count, so a key opens a new entry and
            // the following doc_count fills it through _key. Paths without "buckets", such as
            // aggregations.group.doc_count or hits.total, are skipped.
            while (safeRead.Read())
            {
                if (safeRead.Value != null)
                {
                    // Only scalar tokens pass this check. Property-name tokens are excluded by
                    // their token type, and container starts are excluded by the null check above.
                    if (safeRead.TokenType == JsonToken.String || safeRead.TokenType == JsonToken.Float || safeRead.TokenType == JsonToken.Integer)
                    {
                        if (safeRead.Path.IndexOf("buckets") > 0)
                        {
                            if (safeRead.Path.IndexOf("key") > 0)
                            {
                                LogStatistics obj = new LogStatistics();
                                obj.key = safeRead.Value?.ToString();
                                _key = obj.key;
                                list.Add(obj);
                            }
                            if (safeRead.Path.IndexOf("doc_count") > 0)
                            {
                                // Find returns the first entry with the last seen key. Terms
                                // buckets have distinct keys, so this is the entry the bucket's
                                // key token just added.
                                var item = list.Find(r => r.key == _key);
                                item.value = safeRead.Value?.ToString();
                            }
                        }

                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 按天汇总
        /// </summary>
        /// <param name="where"></param>
        /// <returns></returns>
        public List<LogStatistics> GetCountByDay(LogSearchDto where)
        {
            ArrayList mustFilters = new ArrayList();
            if (where.type > 0)
                //类型不修改
                mustFilters.Add(new { term = new { type = where.type } });

            if (!string.IsNullOrEmpty(where.tenant_id))
                mustFilters.Add(new { term = new { tenant_id = where.tenant_id } });

            if (!string.IsNullOrEmpty(where.project_id))
                mustFilters.Add(new { term = new { project_id = where.project_id } });

            // Uses the same filters as GetAggByIndex but without the is_statistics condition. A
            // date histogram on create_time yields one bucket per day, with keys rendered as
            // yyyy-MM-dd.
            var searchData = new
            {
                size = 0,
                query = new
                {
                    @bool = new
                    {
                        filter = mustFilters
                    }
                },
                aggs = new
                {
                    histogram = new
                    {
                        date_histogram = new
                        {
                            field = "create_time",
                            interval = "day",
                            format = "yyyy-MM-dd"
                        }
                    }
                }
            };

            string url = index_key + ".{0}/_search";
            if (where.project_type == "1")
            {
                url = index_project_key + ".{0}/_search";
            }
            // The month of where.date plus "-*" forms a pattern over every daily index of that
            // month, so the result covers the whole month, one bucket per day of stored
            // create_time values.
            url = String.Format(url, where.date.ToString("yyyy-MM") + "-*");
            var response = client.LowlevelClient.DoRequest<StringResponse>(Elasticsearch.Net.HttpMethod.GET, url, PostData.Serializable(searchData));
            var searchResponse = response.Body;


            JToken token = ReadJSON(searchResponse);
            JsonReader safeRead = token.CreateReader();

            List<LogStatistics> list = new List<LogStatistics>();
            string _key = "";
            while (safeRead.Read())
            {
                if (safeRead.Value != null)
                {
                    if (safeRead.TokenType == JsonToken.String || safeRead.TokenType == JsonToken.Float || safeRead.TokenType == JsonToken.Integer)
                    {
                        if (safeRead.Path.IndexOf("buckets") > 0)
                        {
                            // Each date bucket carries key_as_string, the numeric key and
                            // doc_count, in that order. Only key_as_string opens an entry, because
                            // the numeric key's path ends in ".key" and does not contain
                            // "key_as_string".
                            if (safeRead.Path.IndexOf("key_as_string") > 0)
                            {
                                LogStatistics obj = new LogStatistics();
                                obj.key = safeRead.Value?.ToString();
                                _key = obj.key;
                                list.Add(obj);
                            }
                            if (safeRead.Path.IndexOf("doc_count") > 0)
                            {
                                var item = list.Find(r => r.key == _key);
                                item.value = safeRead.Value?.ToString();
                            }
                        }

                    }
                }
            }
            return list;
        }

        private JToken ReadJSON(string jsonStr)
        {
            return JObject.Parse(jsonStr);
        }

        /// <summary>
        /// 添加记录
        /// </summary>
        /// <param name="logmessage"></param>
        /// <returns></returns>
        public string AddLogMessage(LogMessage logmessage)
        {
            // The index is chosen by the message's own project_type, not the one given to the
            // constructor, and is dated by currDate.
            string indexname = GetLogIndexName(logmessage.project_type);
            // Creating the index with LogInfoMap before the first write makes the explicit mapping
            // apply. A document sent to a missing index would instead have its fields mapped
            // dynamically from its values.
            if (client.NestClent.Indices.Exists(indexname).Exists == false)
            {
                LogInfoMap(indexname);
            }
           // Reading Result blocks until Elasticsearch answers, and the raw JSON body is returned
           // to the caller as is.
           var mes= client.LowlevelClient.IndexAsync<StringResponse>(indexname, PostData.Serializable(logmessage));
            return mes.Result.Body;
        }

        #region 日志

        /// <summary>
        /// 日志索引
        /// </summary>
        /// <param name="index_name"></param>
        /// <returns></returns>
        private string LogInfoMap(string index_name)
        {
            // A PUT on the index name creates the index with these mappings. content as text
            // allows the phrase search, and the keyword fields are matched exactly by the term
            // filters and the tag aggregation. type and is_statistics as integers serve the
            // numeric term and match conditions.
            var response = client.LowlevelClient.DoRequest<StringResponse>(Elasticsearch.Net.HttpMethod.PUT, index_name, PostData.Serializable(new
            {
                mappings = new
                {
                    properties = new
                    {
                        //日志内容
                        content = new { type = "text" },
                        //创建时间
                        create_time = new { type = "date", format = "yyyy-MM-dd HH:mm:ss" },
                        //标签
                        tag = new { type = "keyword" },
                        //日志类型
                        type = new { type = "integer" },
                        is_statistics = new { type = "integer" },
                        user_id = new { type = "keyword" },
                        user_name = new { type = "keyword" },
                        tenant_id = new { type = "keyword" },
                        tenant_name = new { type = "keyword" },
                        project_id = new { type = "keyword" },
                        project_type = new { type = "keyword" },
                    }
                }
            }));
            return response.Body;
        }

        /// <summary>
        /// 指定当前索引
        /// </summary>
        /// <returns></returns>
        private string GetLogIndexName(string project_type = "0")
        {
            // With project_type "1" the name is concrete_cloud.project.log plus a dot and currDate
            // as yyyy-MM-dd. Any other value gives concrete_cloud.log with the same suffix.
            string indexname = index_key + ".{0}";
            if (project_type == "1")
            {
                indexname = index_project_key + ".{0}";
            }
            indexname = String.Format(indexname, currDate.ToString("yyyy-MM-dd"));
            return indexname;
        }

        #endregion

        #region 访问统计

        /// <summary>
        /// 添加访问
        /// </summary>
        /// <param name="access_input"></param>
        /// <returns></returns>
        public string AddAccess(UserAccessDto access_input)
        {
            // A public entry point that passes straight through to AddAccessLog; AddDevops below
            // does the same for technician records.
            return AddAccessLog(access_input);
        }

        /// <summary>
        /// 添加访问
        /// </summary>
        /// <param name="access_input"></param>
        /// <returns></returns>
        public string AddDevops(UserDevopsDto access_input)
        {
            return AddDevopsLog(access_input);
        }





        /// <summary>
        /// 用户访问统计
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public List<TotalDto> GetAccessByIndex(AccessSearchDto input)
        {
            // Access records live in one undated index, so a search spans all recorded days unless
            // a date range is given.
            string index_name = access_key;
            client.SetNestClentIndexName(index_name);

            // The request returns no hits, only the top_tags terms aggregation built in
            // CreateSearchAccessRequest.
            ISearchResponse<UserAccess> searchResponse = client.NestClent.Search<UserAccess>(CreateSearchAccessRequest(input));
            List<TotalDto> list = new List<TotalDto>();
           // Each aggregation is cast to BucketAggregate and each bucket to KeyedBucket<object>,
           // the shape the single terms aggregation produces. Each key becomes a string paired
           // with its document count, already ordered by count descending.
           foreach(var ag in searchResponse.Aggregations.Values)
            {
                foreach (KeyedBucket<object> document in ((BucketAggregate)ag).Items)
                {
                    TotalDto obj = new TotalDto();
                    obj.total = document.DocCount;
                    obj.key = document.Key.ToString();
                    list.Add(obj);
                }

            }
            return list;
        }

        private Func<SearchDescriptor<UserAccess>, ISearchRequest> CreateSearchAccessRequest(AccessSearchDto input)
        {
            //这是一个集合，装着要放到must[]节点中的过滤器
            List<Func<QueryContainerDescriptor<UserAccess>, QueryContainer>> mustFilters = new List<Func<QueryContainerDescriptor<UserAccess>, QueryContainer>>();
            //时间
            if (!string.IsNullOrEmpty(input.date))
                mustFilters.Add(t => t.DateRange(v => v.Field("access_time").LessThan(input.end_date).GreaterThanOrEquals(input.date)));

            // The date range applies only when input.date is set, and then keeps access_time from
            // date up to but excluding end_date. input.key names the field to group by, and
            // input.size limits how many groups come back, most frequent first.
            return r => r.Size(0).Query(q => q.Bool(b =>
            b.Filter(mustFilters))).Aggregations(a =>
             a.Terms("top_tags", t =>
                        t.Field(input.key).Order(f => f.CountDescending()).Size(input.size)));
        }

        #endregion

        #region 技术员

        /// <summary>
        /// 技术员操作统计
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public List<UserDevops> GetDevopsByIndex(AccessDevopsDto input)
        {
            // Technician records are read from one fixed index regardless of date.
            string index_name = devops_key;
            client.SetNestClentIndexName(index_name);

            ISearchResponse<UserDevops> searchResponse = client.NestClent.Search<UserDevops>(CreateDevopsRequest(input));
            List<UserDevops> list = new List<UserDevops>();
            foreach (var document in searchResponse.Documents)
            {
                list.Add(document);
            }
            return list;
        }
        private Func<SearchDescriptor<UserDevops>, ISearchRequest> CreateDevopsRequest(AccessDevopsDto where)
        {
            //这是一个集合，装着要放到must[]节点中的过滤器
            List<Func<QueryContainerDescriptor<UserDevops>, QueryContainer>> mustFilters = new List<Func<QueryContainerDescriptor<UserDevops>, QueryContainer>>();
            //用户不修改
            mustFilters.Add(t => t.Term(f => f.user_id, where.user_id));

            // The user_id term is always applied, so only that user's records come back, at most
            // where.size of them, newest first by access_time.
            return r => r.Size(where.size)
            .Query(q => q.Bool(b => b.Filter(f => f.Bool(fb => fb.Must(mustFilters))))).Sort(a => a.Descending(new Field("access_time")));
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 添加访问记录
        /// </summary>
        /// <param name="access_input"></param>
        /// <returns></returns>
        private string AddAccessLog(UserAccessDto access_input)
        {
            // Follows the same create-if-missing-then-index sequence as AddLogMessage, but against
            // a single fixed index name.
            string index_name = GetAccessName();
            if (client.NestClent.Indices.Exists(index_name).Exists == false)
            {
                AccessMap(index_name);
            }
            UserAccess access = init(access_input);
            // Reading Result blocks until the write completes, and the raw response body is
            // returned.
            return client.LowlevelClient.IndexAsync<StringResponse>(index_name, PostData.Serializable(access)).Result.Body;
        }

        /// <summary>
        /// 添加技术员访问记录
        /// </summary>
        /// <param name="access_input"></param>
        /// <returns></returns>
        private string AddDevopsLog(UserDevopsDto access_input)
        {
            // Same sequence as AddAccessLog, using the technician index and its mapping.
            string index_name = GetDevopsName();
            if (client.NestClent.Indices.Exists(index_name).Exists == false)
            {
                DevopsMap(index_name);
            }
            UserDevops access = init(access_input);
            return client.LowlevelClient.IndexAsync<StringResponse>(index_name, PostData.Serializable(access)).Result.Body;
        }




        #region 类型组装

        /// <summary>
        /// 类型组装
        /// </summary>
        /// <param name="input"></param>
        private UserAccess init(UserAccessDto input)
        {
            // access_time and the year, month, day and hour fields come from currDate, not from
            // the input, so every record from one instance carries the same time. The split fields
            // are whole numbers that match the integer mappings in AccessMap.
            return new UserAccess
            {
                menu_name = input.menu_name,
                child_menu_name = input.child_menu_name,
                menu_url = input.menu_url,
                menu_code = input.menu_code,
                child_menu_code = input.child_menu_code,
                access_time = currDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                user_id = input.user_id,
                user_name = input.user_name,
                tenant_id = input.tenant_id,
                year = currDate.Year,
                month = currDate.Month,
                day = currDate.Day,
                hour = currDate.Hour
            };
        }

        /// <summary>
        /// 类型组装
        /// </summary>
        /// <param name="input"></param>
        private UserDevops init(UserDevopsDto input)
        {
            // Matches the access version except that no tenant_id is copied, in line with
            // DevopsMap, which declares no tenant_id field.
            return new UserDevops
            {
                menu_name = input.menu_name,
                child_menu_name = input.child_menu_name,
                menu_url = input.menu_url,
                menu_code = input.menu_code,
                child_menu_code = input.child_menu_code,
                access_time = currDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                user_id = input.user_id,
                user_name = input.user_name,
                year = currDate.Year,
                month = currDate.Month,
                day = currDate.Day,
                hour = currDate.Hour
            };
        }

        #endregion

        #region ES Mapping

        /// <summary>
        /// Mapping
        /// </summary>
        /// <param name="index_name"></param>
        /// <returns></returns>
        private string AccessMap(string index_name)
        {
            // All string fields are keyword, so grouping by any of them in GetAccessByIndex works
            // on the exact stored value. access_time uses the same date pattern that init writes.
            var response = client.LowlevelClient.DoRequest<StringResponse>(Elasticsearch.Net.HttpMethod.PUT, index_name, PostData.Serializable(new
            {
                mappings = new
                {
                    properties = new
                    {
                        menu_name = new { type = "keyword" },
                        child_menu_name = new { type = "keyword" },
                        menu_url = new { type = "keyword" },
                        menu_code = new { type = "keyword" },
                        child_menu_code = new { type = "keyword" },
                        tenant_id = new { type = "keyword" },
                        user_id = new { type = "keyword" },
                        user_name = new { type = "keyword" },
                        access_time = new { type = "date", format = "yyyy-MM-dd HH:mm:ss" },
                        year = new { type = "integer" },
                        month = new { type = "integer" },
                        day = new { type = "integer" },
                        hour = new { type = "integer" },
                    }
                }
            }));
            return response.Body;
        }

        /// <summary>
        /// Devops
        /// </summary>
        /// <param name="index_name"></param>
        /// <returns></returns>
        private string DevopsMap(string index_name)
        {
            // Mirrors AccessMap without tenant_id.
            var response = client.LowlevelClient.DoRequest<StringResponse>(Elasticsearch.Net.HttpMethod.PUT, index_name, PostData.Serializable(new
            {
                mappings = new
                {
                    properties = new
                    {
                        menu_name = new { type = "keyword" },
                        child_menu_name = new { type = "keyword" },
                        menu_url = new { type = "keyword" },
                        menu_code = new { type = "keyword" },
                        child_menu_code = new { type = "keyword" },
                        user_id = new { type = "keyword" },
                        user_name = new { type = "keyword" },
                        access_time = new { type = "date", format = "yyyy-MM-dd HH:mm:ss" },
                        year = new { type = "integer" },
                        month = new { type = "integer" },
                        day = new { type = "integer" },
                        hour = new { type = "integer" },
                    }
                }
            }));
            return response.Body;
        }

        /// <summary>
        /// 获取访问索引名称
        /// </summary>
        /// <returns></returns>
        private string GetAccessName()
        {
            // A fixed name with no date suffix, unlike GetLogIndexName; GetDevopsName below works
            // the same way.
            return access_key;
        }

        /// <summary>
        /// 获取访问索引名称
        /// </summary>
        /// <returns></returns>
        private string GetDevopsName()
        {
            return devops_key;
        }

        #endregion

        #endregion
    }
}
