namespace DP.DBUtility
{
    /// <summary>
    /// 雪花ID生成器: the worker and datacenter ids of a 64-bit id (41 bits of milliseconds, 5 + 5
    /// bits of ids, 12 bits of sequence).
    /// </summary>
    public class SnowflakeIdWorker
    {
        private readonly long workerId;
        private readonly long datacenterId;

        public SnowflakeIdWorker(long workerId, long datacenterId)
        {
            this.workerId = workerId;
            this.datacenterId = datacenterId;
        }
    }
}
