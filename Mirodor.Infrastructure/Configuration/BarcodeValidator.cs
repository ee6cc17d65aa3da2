namespace Mirodor.Infrastructure.Configuration
{
    /// <summary>
    /// 条码校验：5 至 50 位的字母、数字、'-' 或 '_'。The handlers cut the first five characters
    /// of a valid barcode, and STOCK_BARCODE holds 50. Register it as a singleton.
    /// </summary>
    public class BarcodeValidator
    {
        public const int MinLength = 5;

        public const int MaxLength = 50;

        public Task<bool> Validate(string barcode)
        {
            return Task.FromResult(barcode != null
                && barcode.Length >= MinLength
                && barcode.Length <= MaxLength
                && barcode.All(c => c < 128 && (char.IsLetterOrDigit(c) || c == '-' || c == '_')));
        }
    }
}
