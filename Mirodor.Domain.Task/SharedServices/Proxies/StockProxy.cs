namespace Mirodor.Domain.Task.SharedServices.Proxies;
using Task = System.Threading.Tasks.Task;

/// <summary>
/// Calls into the Stock domain. Each method looks up "Stock" and then a method name, and passes its
/// arguments in order, so names and argument order must match that side.
/// </summary>
public sealed class StockProxy
{
    /// <summary>
    /// AvertStrategy_Simple treats a null GetBarcode result as an empty cell, and a null GetSpec
    /// result as a cue to use the cell's spec.
    /// </summary>
    private readonly IDomain _domain;

    /// <summary>
    /// Relocate passes begin and end times as one tuple. AutoOut takes a single timestamp, and
    /// Record takes begin and end separately. GetStorageLinesNum accepts a null cell id. GetCell
    /// and ChooseStorageCell return a nullable cell id.
    /// </summary>
    public StockProxy(IDomain domain)
    {
        _domain = domain;
    }

    /// <summary>
    /// 获取条码
    /// </summary>
    /// <param name="cell">Cell.Id</param>
    /// <returns></returns>
    public Task<string> GetBarcode(int cell) => _domain["Stock"].Item2["GetBarcode"].Invoke<string>(cell);

    /// <summary>
    /// 获取条码的库位
    /// </summary>
    /// <param name="barcode"></param>
    /// <returns></returns>
    public Task<int?> GetCell(string barcode) => _domain["Stock"].Item2["GetCell"].Invoke<int?>(barcode);

    /// <summary>
    /// 获取规格
    /// </summary>
    /// <param name="barcode"></param>
    /// <returns></returns>
    public Task<int?> GetSpec(string barcode) => _domain["Stock"].Item2["GetSpec"].Invoke<int?>(barcode);

    /// <summary>
    /// 交易转移
    /// </summary>
    /// <param name="transaction">流水号</param>
    /// <param name="barcode">条码</param>
    /// <param name="spec">规格</param>
    /// <param name="original">起点</param>
    /// <param name="destination">终点</param>
    /// <param name="operator"></param>
    /// <returns></returns>
    public Task Relocate(string transaction, string barcode, int? spec, int original, int destination, int @operator,string tag, (DateTime, DateTime) timestamp) => _domain["Stock"].Item2["Relocate"].Invoke(transaction, barcode, spec, original, destination, @operator, tag, timestamp);

    /// <summary>
    /// 挑选库位
    /// </summary>
    /// <param name="destination">目标地点</param>
    /// <param name="goodsid">物料</param>
    /// <returns></returns>
    public Task<int?> ChooseStorageCell(
        int destination,
        int goodsid,
        bool bEnable,
        string isLocal,
        string materialType,
        string workOrderNo,
        string qualityState,
        string productDate) => _domain["Stock"].Item2["ChooseStorageCell"].Invoke<int?>(destination,
        goodsid,
        bEnable,
        isLocal,
        materialType,
        workOrderNo,
        qualityState,
        productDate
        );

    /// <summary>
    /// 出库申请
    /// </summary>
    /// <param name="barcode">条码</param>
    /// <param name="operator">操作工</param>
    /// <param name="tag">标签</param>
    /// <returns></returns>
    public Task OutboundForPallet(string barcode, int @operator, string tag) => _domain["Stock"].Item2["OutboundForPallet"].Invoke(barcode, @operator, tag);


    /// <summary>
    /// 入库申请
    /// </summary>
    /// <param name="barcode">条码</param>
    /// <param name="destination">目标地点</param>
    /// <param name="material">物料</param>
    /// <param name="operator">操作工</param>
    /// <param name="tag">标签</param>
    /// <returns></returns>
    public Task PalletIn(string barcode, int destination, int material, int @operator, string tag) => _domain["Stock"].Item2["PalletIn"].Invoke(barcode, destination, material, @operator, tag);

    /// <summary>
    /// 移库重写
    /// </summary>
    /// <param name="transaction">交易码</param>
    /// <param name="barcode">托盘条码码</param>
    /// <param name="original">初始库位</param>
    /// <param name="destination">目标库位</param>
    /// <param name="operator">操作工</param>
    /// <param name="tag">标签</param>
    /// <returns></returns>
     public Task AutoOut(string transaction, string barcode, int original, int destination, int @operator, string tag , DateTime timestamp) => _domain["Stock"].Item2["AutoOut"].Invoke(transaction, barcode, original, destination, @operator, tag, timestamp);
     
     /// <summary>
    /// 根据条码获取材料
    /// </summary>
    /// <param name="barcode">条码</param>
    /// <returns></returns>
    public Task<int?> GetStorageMaterial(string barcode) => _domain["Stock"].Item2["GetStorageMaterial"].Invoke<int?>(barcode);

    /// <summary>
    /// 记录
    /// </summary>
    /// <param name="transaction">交易码</param>
    /// <param name="barcode">托盘条码码</param>
    /// <param name="original">初始库位</param>
    /// <param name="destination">目标库位</param>
    /// <param name="operator">操作工</param>
    /// <param name="tag">标签</param>
    /// <returns></returns>
     public Task Record(string transaction, string barcode, int original, int destination, int @operator, string tag ,DateTime beginTime,DateTime timestamp) => _domain["Stock"].Item2["Record"].Invoke(transaction, barcode, original, destination, @operator, tag, beginTime, timestamp);
     
    /// <summary>
    /// 查询此库位(通道)存在多少条record
    /// </summary>
    /// <param name="cellId"></param>
    /// <returns></returns>
    public Task<int> GetStorageLinesNum(int? cellId) => _domain["Stock"].Item2["GetStorageLinesNum"].Invoke<int>(cellId);

    /// <summary>
    /// 补报
    /// </summary>
    /// <param name="transaction">交易码</param>
    /// <param name="barcode">条码</param>
    /// <param name="tag">标签</param>
    /// <param name="feedbackStatus">反馈状态</param>
    /// <returns></returns>
    public Task<string> Reupload(string transaction,string barcode,string tag,string feedbackStatus) => _domain["Stock"].Item2["Reupload"].Invoke<string>(transaction,barcode,tag,feedbackStatus);

    /// <summary>
    /// 滚筒提示，涉及到滚筒需要关闭
    /// </summary>
    /// <param name="barcode">条码</param>
    /// <param name="code">编码</param>
    /// <param name="message">提示语</param>
    /// <param name="operator">操作工</param>
    /// <returns></returns>
    public Task<string> SetRollResult(string barcode,string code,string message,int @operator) => _domain["Stock"].Item2["SetRollResult"].Invoke<string>(barcode,code,message,@operator);

     /// <summary>
    /// 派車
    /// </summary>
    /// <param name="barcode">条码</param>
    /// <param name="tag">受控标签</param>
    /// <param name="destination">目标地点</param>
    /// <returns></returns>
     public Task SendAGV(string barcode, string tag, int destination) => _domain["Stock"].Item2["SendAGV"].Invoke(barcode, tag, destination);

     /// <summary>
    /// 出库上报
    /// </summary>
    /// <param name="transaction">交易码</param>
    /// <param name="barcode">条码</param>
    /// <param name="requestNo">申请编号</param>
    /// <param name="feedbackStatus">反馈状态</param>
    /// <returns></returns>
    public Task SendOutToHiWMS(string transaction, string barcode,string requestNo, string feedbackStatus) => _domain["Stock"].Item2["SendOutToHiWMS"].Invoke(transaction, barcode, requestNo,feedbackStatus);
     
}
