using Elasticsearch.Net;
using Nest;

namespace ConcreteCloud.Es.Log
{
    /// <summary>
    /// ES客户端：NEST 与低级客户端，连接同一节点
    /// </summary>
    public class ElasticsearchClient
    {
        private readonly ConnectionSettings settings;

        /// <summary>
        /// NEST客户端，默认索引见 SetNestClentIndexName
        /// </summary>
        public ElasticClient NestClent { get; }

        /// <summary>
        /// 低级客户端
        /// </summary>
        public ElasticLowLevelClient LowlevelClient { get; }

        /// <param name="url">节点地址，空为 NEST 默认节点</param>
        /// <param name="index">默认索引</param>
        /// <param name="user">用户名，空则不认证</param>
        /// <param name="pwd">密码</param>
        public ElasticsearchClient(string url, string index, string user, string pwd)
        {
            settings = new ConnectionSettings(string.IsNullOrEmpty(url) ? null : new Uri(url));
            if (!string.IsNullOrEmpty(user))
                settings.BasicAuthentication(user, pwd);
            SetNestClentIndexName(index);
            NestClent = new ElasticClient(settings);
            LowlevelClient = new ElasticLowLevelClient(settings);
        }

        /// <summary>
        /// 指定 NEST 客户端之后调用的默认索引
        /// </summary>
        /// <param name="name"></param>
        public void SetNestClentIndexName(string name)
        {
            settings.DefaultIndex(name);
        }
    }
}
