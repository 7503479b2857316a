using Newtonsoft.Json;

namespace Rennonex.Common
{
    /// <summary>
    /// ReadJson must consume exactly the tokens that WriteJson produced for the same object.
    /// </summary>
    public interface IJsonSerializable
    {
        void ReadJson(JsonTextReader jsonTextReader);

        void WriteJson(JsonTextWriter jsonTextWriter);
    }
}
