/*
 * Shapes of records as they are stored and read back: a log entry with a LogType level and a time
 * held as formatted text, document counts per daily index, key/value statistic rows, and
 * technician and user access records. The user access record adds a tenant. Counts and statistic
 * values are held as strings.
 */
namespace ConcreteCloud.Es.Model
{
    /// <summary>
    /// 日志类型
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// Values start at 1, so a LogSearchDto type of 0 can mean every level; the tests search
        /// with type 3 to get only errors.
        /// </summary>
        info = 1,
        warn = 2,
        error = 3
    }

    /// <summary>
    /// 日志记录
    /// </summary>
    public class LogMessage
    {
        public LogType type { get; set; }
        public int is_statistics { get; set; }
        public string content { get; set; }
        /// <summary>
        /// yyyy-MM-dd HH:mm:ss
        /// </summary>
        public string create_time { get; set; }
        public string tag { get; set; }
        public string user_id { get; set; }
        public string user_name { get; set; }
        public string tenant_id { get; set; }
        public string tenant_name { get; set; }
        public string project_id { get; set; }
        public string project_type { get; set; }
    }

    /// <summary>
    /// 每日索引的文档数
    /// </summary>
    public class LogIndexStatistics
    {
        public DateTime date { get; set; }
        /// <summary>
        /// Held as text; the tests compare it with strings such as "2".
        /// </summary>
        public string count { get; set; }
    }

    /// <summary>
    /// 统计项
    /// </summary>
    public class LogStatistics
    {
        public string key { get; set; }
        public string value { get; set; }
    }

    /// <summary>
    /// 技术员操作记录
    /// </summary>
    public class UserDevops
    {
        public string menu_name { get; set; }
        public string child_menu_name { get; set; }
        public string menu_url { get; set; }
        public string menu_code { get; set; }
        public string child_menu_code { get; set; }
        public string access_time { get; set; }
        public string user_id { get; set; }
        public string user_name { get; set; }
        public int year { get; set; }
        public int month { get; set; }
        public int day { get; set; }
        public int hour { get; set; }
    }

    /// <summary>
    /// 用户访问记录
    /// </summary>
    public class UserAccess : UserDevops
    {
        public string tenant_id { get; set; }
    }
}
