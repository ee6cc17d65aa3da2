namespace Mirodor.Infrastructure.Database.Compatible
{
    /// <summary>
    /// 命名空间占位：调用方的 using 指令引用此命名空间
    /// </summary>
    public static class Placeholder
    {
    }
}
