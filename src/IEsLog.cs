/*
 * Contract of the log service. Three writes differ only in the level they record. A raw write
 * returns the node's response body, as the tests show. Two further writes record user activity.
 * The queries cover listing, per-index counts, per-tag and per-day statistics, grouped access
 * totals and a technician's history.
 */
using ConcreteCloud.Es.Dto;
using ConcreteCloud.Es.Model;

namespace ConcreteCloud.Es.Log
{
    /// <summary>
    /// ES日志记录
    /// </summary>
    public interface IEsLog
    {
        void LogError(LogInfoDto message);
        void LogInfo(LogInfoDto message);
        void LogWarn(LogInfoDto message);
        List<LogMessage> GetLogByIndex(LogSearchDto input);
        List<LogIndexStatistics> GetIndexInfoByIndex(string project_type = "0");
        List<LogStatistics> GetAggByIndex(LogSearchDto where);
        List<LogStatistics> GetCountByDay(LogSearchDto where);
        string AddLogMessage(LogMessage logmessage);
        string AddAccess(UserAccessDto access_input);
        string AddDevops(UserDevopsDto access_input);
        List<TotalDto> GetAccessByIndex(AccessSearchDto input);
        List<UserDevops> GetDevopsByIndex(AccessDevopsDto input);
    }
}
