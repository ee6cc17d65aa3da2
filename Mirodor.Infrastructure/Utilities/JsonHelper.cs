using Newtonsoft.Json;

namespace Mirodor.Infrastructure.Utilities
{
    /// <summary>
    /// JSON 帮助类
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// Reads JSON text (Newtonsoft), e.g. {"1":[["edit","goto"]]} into IDictionary&lt;int, string[][]&gt;.
        /// Null, empty or blank text gives default(T); text that is not JSON of T throws.
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            return string.IsNullOrWhiteSpace(json) ? default : JsonConvert.DeserializeObject<T>(json);
        }
    }
}
