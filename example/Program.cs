/*
 * Writes three log records at the info, warn and error levels, one user access and one technician
 * record through EsLog, then runs each query method and prints its result as JSON. The node
 * address is the first argument if one is given, otherwise a local node on port 9200. The writes
 * come first so that the queries made after them have today's records to work from.
 */
using ConcreteCloud.Es.Dto;
using ConcreteCloud.Es.Log;
using Newtonsoft.Json;

namespace ConcreteCloud.Es.Example
{
    /// <summary>
    /// 示例：写入日志、访问与技术员记录，再读回统计
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            IEsLog log = new EsLog(args.Length > 0 ? args[0] : "http://127.0.0.1:9200");
            var now = DateTime.Now;
            // Only the first two records have is_statistics = 1 with a tag. The tests show
            // GetAggByIndex counting such records per tag, so the error record below stays out of
            // that count.
            log.LogInfo(new LogInfoDto { content = "pour started", create_time = now, tag = "pour", is_statistics = 1, tenant_id = "t1", project_id = "p1" });
            log.LogWarn(new LogInfoDto { content = "mixer slow", create_time = now, tag = "mix", is_statistics = 1, tenant_id = "t1", project_id = "p1" });
            log.LogError(new LogInfoDto { content = "pump failed", create_time = now, tag = "pour", tenant_id = "t1", project_id = "p1" });
            log.AddAccess(new UserAccessDto { menu_name = "plan", menu_url = "/plan", user_id = "u1", user_name = "Li", tenant_id = "t1" });
            log.AddDevops(new UserDevopsDto { menu_name = "deploy", menu_url = "/deploy", user_id = "u2", user_name = "Wang" });

            var today = new LogSearchDto { date = now };
            Print("GetLogByIndex", log.GetLogByIndex(today));
            Print("GetIndexInfoByIndex", log.GetIndexInfoByIndex());
            Print("GetAggByIndex", log.GetAggByIndex(today));
            Print("GetCountByDay", log.GetCountByDay(today));
            // The window runs from an hour before now to an hour after it, in the yyyy-MM-dd
            // HH:mm:ss text AccessSearchDto takes, so the access written above falls inside it.
            Print("GetAccessByIndex", log.GetAccessByIndex(new AccessSearchDto { date = now.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss"), end_date = now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"), key = "menu_name", size = 10 }));
            Print("GetDevopsByIndex", log.GetDevopsByIndex(new AccessDevopsDto { user_id = "u2", size = 10 }));
        }

        private static void Print(string name, object result) => Console.WriteLine(name + ": " + JsonConvert.SerializeObject(result));
    }
}
