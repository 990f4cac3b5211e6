using Newtonsoft.Json;
using System.IO;

namespace Plugin.Sdk.Services
{
    public class BaseConfigurationService<T> where T : new()
    {
        /// <summary>
        /// T из {имя T}.json рядом со сборкой T; без файла — new T().
        /// </summary>
        public T Get()
        {
            var path = Path.Combine(Path.GetDirectoryName(typeof(T).Assembly.Location), $"{typeof(T).Name}.json");

            // The file is read on every call; a file holding JSON null gives null rather than new
            // T().
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : new T();
        }
    }
}
