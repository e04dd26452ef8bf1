using Newtonsoft.Json.Linq;

namespace LiveAnchoView.util
{
    public class Setting
    {
        /// <summary>
        /// The app's folder: logs/ is made here and config.json is read from here.
        /// </summary>
        public static string currPath = AppContext.BaseDirectory;

        /// <summary>
        /// A value of config.json; an integer comes back as a boxed int, anything else as text.
        /// </summary>
        public static object? getConfig(string key)
        {
            var value = JObject.Parse(File.ReadAllText(Path.Combine(currPath, "config.json")))[key];
            return value?.Type == JTokenType.Integer ? value.ToObject<int>() : value?.ToString();
        }
    }
}
