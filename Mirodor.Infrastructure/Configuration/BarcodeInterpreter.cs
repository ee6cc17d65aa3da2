namespace Mirodor.Infrastructure.Configuration
{
    /// <summary>
    /// 条码解析：托盘条码的前三位是托盘类型，如 "M2C0001" 为 "M2C"。The result is what station and
    /// cell pallet lists (T_WH_CELL.CELL_PALLET) hold, and an empty-pallet material's code
    /// (T_GOODS_MAIN.GOODS_CODE) begins with it. Register it as a singleton.
    /// </summary>
    public class BarcodeInterpreter
    {
        /// <summary>托盘类型的长度</summary>
        public const int Length = 3;

        /// <summary>
        /// A barcode shorter than Length, or null, is returned as it is.
        /// </summary>
        public Task<string> Interpret(string barcode)
        {
            return Task.FromResult(barcode == null || barcode.Length < Length ? barcode : barcode[..Length]);
        }
    }
}
