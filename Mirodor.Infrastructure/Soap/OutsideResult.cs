namespace Mirodor.Infrastructure.Soap
{
    /// <summary>
    /// 外部系统调用结果
    /// </summary>
    public sealed class OutsideResult
    {
        /// <summary>
        /// 成功：外部系统应答 success=true
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 外部系统的提示语，或调用失败的原因
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 入参
        /// </summary>
        public string ParamIn { get; set; }

        /// <summary>
        /// 出参
        /// </summary>
        public string ParamOut { get; set; }
    }
}
