/*
 * Plain data objects passed into the log service. They cover the inputs for log, user access and
 * technician records; the conditions for log, access-statistics and technician queries; and the
 * key/total pair for grouped access counts. They hold no logic. UserAccessDto extends
 * UserDevopsDto with a tenant. The access search holds its time bounds as formatted strings rather
 * than DateTime values.
 */
namespace ConcreteCloud.Es.Dto
{
    /// <summary>
    /// 日志输入
    /// </summary>
    public class LogInfoDto
    {
        /// <summary>
        /// 1 marks a record for the per-tag statistics; in the tests, records left at 0 are not
        /// counted.
        /// </summary>
        public int is_statistics { get; set; }
        public string content { get; set; }
        public DateTime create_time { get; set; }
        public string tag { get; set; }
        public string user_id { get; set; }
        public string user_name { get; set; }
        public string tenant_id { get; set; }
        public string tenant_name { get; set; }
        public string project_id { get; set; }
        public string project_type { get; set; }
    }

    /// <summary>
    /// 日志查询条件
    /// </summary>
    public class LogSearchDto
    {
        /// <summary>
        /// Selects the day whose records are searched; the tests show that a day with no records
        /// gives an empty list.
        /// </summary>
        public DateTime date { get; set; }
        public string project_type { get; set; }
        /// <summary>
        /// 0 为全部类型
        /// </summary>
        public int type { get; set; }
        public string tenant_id { get; set; }
        public string project_id { get; set; }
        public string search_name { get; set; }
    }

    /// <summary>
    /// 技术员操作输入
    /// </summary>
    public class UserDevopsDto
    {
        public string menu_name { get; set; }
        public string child_menu_name { get; set; }
        public string menu_url { get; set; }
        public string menu_code { get; set; }
        public string child_menu_code { get; set; }
        public string user_id { get; set; }
        public string user_name { get; set; }
    }

    /// <summary>
    /// 用户访问输入
    /// </summary>
    public class UserAccessDto : UserDevopsDto
    {
        public string tenant_id { get; set; }
    }

    /// <summary>
    /// 访问统计条件，时间为 yyyy-MM-dd HH:mm:ss
    /// </summary>
    public class AccessSearchDto
    {
        public string date { get; set; }
        public string end_date { get; set; }
        /// <summary>
        /// 分组字段
        /// </summary>
        public string key { get; set; }
        public int size { get; set; }
    }

    /// <summary>
    /// 技术员操作查询条件
    /// </summary>
    public class AccessDevopsDto
    {
        /// <summary>
        /// The tests get this user's records newest first, and at most size of them.
        /// </summary>
        public string user_id { get; set; }
        public int size { get; set; }
    }

    /// <summary>
    /// 分组统计
    /// </summary>
    public class TotalDto
    {
        public string key { get; set; }
        public long? total { get; set; }
    }
}
