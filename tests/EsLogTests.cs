/*
 * Tests each EsLog operation against an in-memory node created for each test instance and disposed
 * after it, so records never carry over between tests. Helpers build log inputs with defaults and
 * query today's records. InDanish swaps the current culture around a write to check that stored
 * times do not depend on it. Each test writes its records first and then checks what the queries
 * return: order, filters, grouping and empty results.
 */
using ConcreteCloud.Es.Dto;
using ConcreteCloud.Es.Log;
using ConcreteCloud.Es.Model;
using ConcreteCloud.Es.Stubs;
using System.Globalization;
using Xunit;

namespace ConcreteCloud.Es.Tests
{
    /// <summary>
    /// EsLog 的各项工作，每个测试一个新的 ES 替身
    /// </summary>
    public class EsLogTests : IDisposable
    {
        private readonly EsStandIn node = new EsStandIn();
        private readonly EsLog log;
        /// <summary>
        /// Midnight today; records are placed at hour offsets from it, so they stay within today
        /// and sort by time.
        /// </summary>
        private readonly DateTime today = DateTime.Now.Date;

        public EsLogTests()
        {
            log = new EsLog(node.url);
        }

        public void Dispose() => node.Dispose();

        /// <summary>
        /// Defaults put each record in tenant t1, project p1 and project type 0, outside the
        /// statistics, so each test states only what differs.
        /// </summary>
        private static LogInfoDto Message(string content, DateTime create_time, string tenant_id = "t1", string project_id = "p1", string tag = "", int is_statistics = 0, string project_type = "0") =>
            new LogInfoDto { content = content, create_time = create_time, tenant_id = tenant_id, project_id = project_id, tag = tag, is_statistics = is_statistics, project_type = project_type };

        /// <summary>
        /// Blank strings and type 0 apply no filter: the unfiltered call in the sorting test
        /// returns records from both tenants and both projects.
        /// </summary>
        private List<LogMessage> Search(int type = 0, string tenant_id = "", string project_id = "", string search_name = "", string project_type = "0") =>
            log.GetLogByIndex(new LogSearchDto { date = today, type = type, tenant_id = tenant_id, project_id = project_id, search_name = search_name, project_type = project_type });

        /// <summary>
        /// 在写时间为 HH.mm.ss 的区域设置下写入
        /// </summary>
        private static void InDanish(Action write)
        {
            var culture = CultureInfo.CurrentCulture;
            // da-DK writes times as HH.mm.ss, which a date field formatted yyyy-MM-dd HH:mm:ss
            // refuses. Restoring the culture in finally keeps later code unaffected even if the
            // write throws.
            CultureInfo.CurrentCulture = new CultureInfo("da-DK");
            try { write(); }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void Log_writes_store_their_type_in_the_days_index()
        {
            log.LogInfo(Message("started", today.AddHours(1)));
            log.LogWarn(Message("slow", today.AddHours(2)));
            log.LogError(Message("failed", today.AddHours(3), project_type: "1"));

            // The project type 1 error is kept apart from the others, so the default search sees
            // only the info and warn records.
            Assert.Equal(new[] { LogType.info, LogType.warn }, Search().Select(m => m.type));
            var project = Assert.Single(Search(project_type: "1"));
            Assert.Equal(LogType.error, project.type);
            // create_time is read back as yyyy-MM-dd HH:mm:ss text, for example today at 03:00:00.
            Assert.Equal(today.AddHours(3).ToString("yyyy-MM-dd HH:mm:ss"), project.create_time);

            // A caller whose culture writes times as HH.mm.ss still has its record stored.
            InDanish(() => log.LogInfo(Message("danish", today.AddHours(4))));
            Assert.Equal("danish", Search().Last().content);
        }

        [Fact]
        public void AddLogMessage_returns_the_body_and_the_mapping_refuses_a_bad_date()
        {
            Assert.Contains("\"result\":\"created\"", log.AddLogMessage(new LogMessage { type = LogType.info, content = "ok", create_time = "2026-12-01 08:00:00" }));
            // The slash-separated date fails the date mapping. The node's mapper_parsing_exception
            // body comes back in the returned string rather than as a thrown error, and only one
            // record is found afterwards.
            Assert.Contains("mapper_parsing_exception", log.AddLogMessage(new LogMessage { type = LogType.info, content = "bad", create_time = "2026/12/01" }));
            Assert.Single(Search());
        }

        [Fact]
        public void GetLogByIndex_filters_and_sorts_oldest_first()
        {
            log.LogInfo(Message("disk is full", today.AddHours(3), "t2", "p1"));
            log.LogError(Message("disk full on node", today.AddHours(1), "t1", "p1"));
            log.LogError(Message("full disk", today.AddHours(2), "t1", "p2"));

            // Records come back oldest first by create_time (hours 1, 2, 3), not in the order they
            // were written.
            Assert.Equal(new[] { "disk full on node", "full disk", "disk is full" }, Search().Select(m => m.content));
            Assert.Equal(2, Search(type: 3).Count);
            Assert.Equal(2, Search(tenant_id: "t1").Count);
            Assert.Equal(new[] { "disk full on node", "disk is full" }, Search(project_id: "p1").Select(m => m.content));
            // The search text matches case-insensitively as a phrase, with its words in order.
            // "Disk Full" is found in "disk full on node" but not in "full disk" or "disk is
            // full".
            Assert.Equal("disk full on node", Assert.Single(Search(search_name: "Disk Full")).content);
            Assert.Empty(Search(type: 3, tenant_id: "t2"));
            // Yesterday has no records, and the query returns an empty list rather than throwing.
            Assert.Empty(log.GetLogByIndex(new LogSearchDto { date = today.AddDays(-1) }));
        }

        [Fact]
        public void GetIndexInfoByIndex_counts_each_daily_index()
        {
            log.LogInfo(Message("a", today));
            log.LogInfo(Message("b", today));
            log.LogInfo(Message("c", today, project_type: "1"));

            var row = Assert.Single(log.GetIndexInfoByIndex());
            Assert.Equal(today, row.date);
            // Only the two project type 0 records are counted here; the type 1 record is counted
            // under project type "1".
            Assert.Equal("2", row.count);
            Assert.Equal("1", Assert.Single(log.GetIndexInfoByIndex("1")).count);
        }

        [Fact]
        public void GetAggByIndex_counts_statistics_records_per_tag()
        {
            log.LogInfo(Message("a", today, tag: "pour", is_statistics: 1));
            log.LogError(Message("b", today, tag: "pour", is_statistics: 1));
            log.LogError(Message("c", today, tag: "pour", is_statistics: 0));
            log.LogError(Message("d", today, tag: "mix", is_statistics: 1));

            var all = log.GetAggByIndex(new LogSearchDto { date = today });
            // Only is_statistics = 1 records are counted, so pour has 2 (a and b) and c is left
            // out. Tags with equal counts come in key order, so mix comes before pour among the
            // errors.
            Assert.Equal(new[] { "pour:2", "mix:1" }, all.Select(s => s.key + ":" + s.value));
            var errors = log.GetAggByIndex(new LogSearchDto { date = today, type = 3 });
            Assert.Equal(new[] { "mix:1", "pour:1" }, errors.Select(s => s.key + ":" + s.value));
            Assert.Empty(log.GetAggByIndex(new LogSearchDto { date = today.AddDays(-1) }));
        }

        [Fact]
        public void GetCountByDay_counts_per_create_time_day()
        {
            var first = new DateTime(today.Year, today.Month, 1);
            log.LogInfo(Message("a", first.AddHours(9)));
            log.LogInfo(Message("b", first.AddHours(23)));
            log.LogInfo(Message("c", first.AddDays(2), tenant_id: "t2"));

            var days = log.GetCountByDay(new LogSearchDto { date = today });
            // Days 1 to 3 are listed with no gaps; day 2 has no records and still appears with a
            // count of 0.
            Assert.Equal(new[] { 2, 0, 1 }, days.Select(d => int.Parse(d.value)));
            Assert.Equal(first.ToString("yyyy-MM-dd"), days[0].key);
            // The tenant filter leaves only record c, so a single day appears.
            Assert.Equal("1", Assert.Single(log.GetCountByDay(new LogSearchDto { date = today, tenant_id = "t2" })).value);
        }

        [Fact]
        public void GetAccessByIndex_groups_by_key_inside_the_time_range()
        {
            // The window reaches one second either side of the writes because its bounds are text
            // with whole seconds only.
            var before = DateTime.Now.AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss");
            var access = new EsLog(node.url);
            var after = DateTime.Now.AddSeconds(1).ToString("yyyy-MM-dd HH:mm:ss");
            foreach (var menu in new[] { "plan", "mix", "plan", "pour", "mix", "plan" })
                access.AddAccess(new UserAccessDto { menu_name = menu, user_id = "u1", tenant_id = "t1" });

            List<TotalDto> Stats(string date, string end_date) =>
                log.GetAccessByIndex(new AccessSearchDto { date = date, end_date = end_date, key = "menu_name", size = 2 });
            // size = 2 keeps the two most frequent menus, plan with 3 and mix with 2, and drops
            // pour with 1.
            Assert.Equal(new[] { "plan:3", "mix:2" }, Stats(before, after).Select(t => t.key + ":" + t.total));
            Assert.Empty(Stats(after, DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss")));
            Assert.Empty(Stats("2000-01-01 00:00:00", before));
            // A start date written with slashes gives an empty result rather than an error.
            Assert.Empty(Stats(before.Replace('-', '/'), after));
            InDanish(() => access.AddAccess(new UserAccessDto { menu_name = "plan", user_id = "u1", tenant_id = "t1" }));
            // The record written under da-DK still counts, raising plan from 3 to 4.
            Assert.Equal(new[] { "plan:4", "mix:2" }, Stats(before, after).Select(t => t.key + ":" + t.total));
        }

        [Fact]
        public void GetDevopsByIndex_gives_one_users_records_newest_first()
        {
            log.AddDevops(new UserDevopsDto { menu_name = "old", user_id = "u1" });
            // Waiting more than a second gives u1's two records different access times, so their
            // newest-first order is settled.
            Thread.Sleep(1100);
            var later = new EsLog(node.url);
            later.AddDevops(new UserDevopsDto { menu_name = "new", user_id = "u1" });
            InDanish(() => later.AddDevops(new UserDevopsDto { menu_name = "other", user_id = "u2" }));

            Assert.Equal(new[] { "new", "old" }, log.GetDevopsByIndex(new AccessDevopsDto { user_id = "u1", size = 10 }).Select(d => d.menu_name));
            // size = 1 keeps only u1's newest record.
            Assert.Equal("new", Assert.Single(log.GetDevopsByIndex(new AccessDevopsDto { user_id = "u1", size = 1 })).menu_name);
            Assert.Equal("other", Assert.Single(log.GetDevopsByIndex(new AccessDevopsDto { user_id = "u2", size = 10 })).menu_name);
        }
    }
}
