namespace Mirodor.Infrastructure.Database
{
    /// <summary>
    /// 读锁提示（MariaDB 不需要提示，仅接受）
    /// </summary>
    public enum Lock
    {
        NoLock,
        ReadUncommitted,
        TABLOCK,
        WITH_UR
    }
}
