/*
 * Reads and writes JSON to files, strings and HTTP responses, using one shared Newtonsoft settings
 * object: indented output, unknown members ignored, nulls written. The Enc/Decr variants pass the
 * text through EncryptionSrv, and the reading side falls back to plain text when decryption raises
 * FormatException. Failures are rethrown as a plain Exception whose message joins a localized
 * resource text, the path or context, and the inner message. ReadUrlDecr is the exception: it logs
 * failures and returns default. DictionaryStringStringConverter reads JSON objects with scalar
 * values into Dictionary<string, string>.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Net.Http;

namespace FENLARIA.SL;

public class JsonSrv : IJsonSrv
{
    /// <summary>
    /// Used by every method. MissingMemberHandling.Ignore lets JSON with extra properties load, and
    /// NullValueHandling.Include writes null properties instead of leaving them out.
    /// </summary>
    readonly JsonSerializerSettings _settings = new()
    {
        Formatting = Formatting.Indented,
        MissingMemberHandling = MissingMemberHandling.Ignore,
        NullValueHandling = NullValueHandling.Include
    };
    /// <summary>
    /// Any serialization or file error, including a bad path, is reported with the NotParseJsonFile
    /// text plus the path.
    /// </summary>
    public void Write<T>(T instance, string filePath)
    {
        try
        {
            var str = JsonConvert.SerializeObject(instance, _settings);
            File.WriteAllText(filePath, str);
        }
        catch (Exception ex)
        {
            throw new Exception($"{ResourceEmbeddedSrv.Instance.GetResource("NotParseJsonFile")} \n{filePath}\n{ex.Message}");
        }
    }

    public void WriteEnc<T>(T instance, string filePath)
    {
        try
        {
            var str = JsonConvert.SerializeObject(instance, _settings);

            var encStr = str;


            // Encrypts unless the settings explicitly set IsDecryptData to true. When
            // ApplicationSettings is null the comparison is still not true, so the text is
            // encrypted.
            if (HostApp.GetSrv<IApplicationSettingsService>().ApplicationSettings?.IsDecryptData != true)
            {
                try
                {
                    encStr = EncryptionSrv.Instance.EncryptString(str);
                }
                catch (Exception ex)
                {
                    // Only the message is kept here; the outer catch adds the resource text and
                    // the path.
                    throw new Exception(ex.Message);
                }
            }

            File.WriteAllText(filePath, encStr);
        }
        catch (Exception ex)
        {
            throw new Exception($"{ResourceEmbeddedSrv.Instance.GetResource("NotParseJsonFile")} \n{filePath}\n{ex.Message}");
        }
    }

    /// <summary>
    /// Сериализовать объект в строку 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="model"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public string WriteStr<T>(T model)
    {
        string serializedJson = string.Empty;
        try
        {
            serializedJson = JsonConvert.SerializeObject(model, _settings);
        }
        catch (Exception ex)
        {
            throw new Exception($"{ResourceEmbeddedSrv.Instance.GetResource("NotParseObject")} \n{ResourceEmbeddedSrv.Instance.GetResource("InJsonFormat")} \n{ex.Message}");
        }

        return serializedJson;
    }

    public T Read<T>(string filePath)
    {
        try
        {
            var json = File.ReadAllText(filePath);
            // A JSON null literal yields default(T) without an error.
            var deserializeInstance = JsonConvert.DeserializeObject<T>(json, _settings);

            return deserializeInstance;
        }
        catch (Exception ex)
        {
            throw new Exception($"{ResourceEmbeddedSrv.Instance.GetResource("NotParseInstance")} \n{filePath}\n{ex.Message}");
        }
    }

    public T ReadDecr<T>(string filePath)
    {
        try
        {
            var json = File.ReadAllText(filePath);

            string resultJsonStr = string.Empty;

            try
            {
                // A FormatException from DecryptString is taken to mean the file holds plain JSON:
                // it is logged at debug level and the raw text is parsed instead. Any other
                // decryption error is logged as a warning and rethrown, then wrapped again with
                // NotParseInstance and the path.
                resultJsonStr = EncryptionSrv.Instance.DecryptString(json);
            }
            catch (FormatException)
            {
                var logStr = $"{ResourceEmbeddedSrv.Instance.GetResource("DescryptErrFile")}\n{filePath}\n" +
                             $"{ResourceEmbeddedSrv.Instance.GetResource("ProbablyFileNotEncrypted")}";
                LogSrv.Instance.Debug(logStr);
                resultJsonStr = json;
            }
            catch (Exception e)
            {
                LogSrv.Instance.Warn(e.Message ?? "");
                throw new Exception(e.Message);
            }

            var deserializeInstance = JsonConvert.DeserializeObject<T>(resultJsonStr, _settings);

            return deserializeInstance;
        }
        catch (Exception ex)
        {
            throw new Exception($"{ResourceEmbeddedSrv.Instance.GetResource("NotParseInstance")} \n{filePath}\n{ex.Message}");
        }
    }

    /// <summary>
    /// Прочитать строку в формате Json и вернуть объект.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="str"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public T ReadStr<T>(string str)
    {
        var deserializeInstance = default(T);
        try
        {
            // Errors are wrapped with the NotParseInstance and InJsonFormat texts and the inner
            // message.
            deserializeInstance = JsonConvert.DeserializeObject<T>(str, _settings);
        }
        catch (Exception ex)
        {
            throw new Exception($"{ResourceEmbeddedSrv.Instance.GetResource("NotParseInstance")} \n{ResourceEmbeddedSrv.Instance.GetResource("InJsonFormat")} \n\n{ex.Message}");
        }

        return deserializeInstance;
    }

    /// <summary>
    /// Считать по HTTP
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="url"></param>
    /// <returns></returns>
    public async Task<T> ReadUrl<T>(string url)
    {
        using HttpClient client = new HttpClient();
        // A new HttpClient is created and disposed on each call. A non-success status gives
        // default(T). Network errors are not caught here and reach the caller unchanged, while bad
        // JSON surfaces as the wrapped exception from ReadStr.
        var response = await client.GetAsync(url);

        if (!response.IsSuccessStatusCode)
        {
            return default;
        }

        string jsonStr = await response.Content.ReadAsStringAsync();
        return ReadStr<T>(jsonStr);
    }

    /// <summary>
    /// Считать расшифрованную строку в формате Json и вернуть объект.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="url"></param>
    /// <returns></returns>
    public async Task<T> ReadUrlDecr<T>(string url)
    {
        // Unlike ReadUrl, every failure, whether network, decryption or parsing, is logged as an
        // error and turned into default(T). Callers therefore cannot tell a failed read from a
        // null result.
        try
        {
            using HttpClient client = new HttpClient();
            var response = await client.GetAsync(url);

            if (!response.IsSuccessStatusCode)
            {
                return default;
            }

            string jsonStr = await response.Content.ReadAsStringAsync();

            string resultJsonStr = string.Empty;

            try
            {
                // Same fallback as ReadDecr: a FormatException means the body is treated as
                // unencrypted JSON.
                resultJsonStr = EncryptionSrv.Instance.DecryptString(jsonStr);
            }
            catch (FormatException)
            {
                var logStr = $"{ResourceEmbeddedSrv.Instance.GetResource("DescryptErrFile")}\n{url}\n" +
                             $"{ResourceEmbeddedSrv.Instance.GetResource("ProbablyFileNotEncrypted")}";
                LogSrv.Instance.Debug(logStr);
                resultJsonStr = jsonStr;
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Error("Не удалось рашировать файл" + ex.Message);
                throw new Exception(ex.Message);
            }

            return ReadStr<T>(resultJsonStr);
        }
        catch (Exception ex)
        {
            LogSrv.Instance.Error($"{ResourceEmbeddedSrv.Instance.GetResource("ErrorReadJsinUrl")}" + $"\n{ex.Message}");
            return default;
        }
    }
}

/// <summary>
/// Конвертация.
/// </summary>
public class DictionaryStringStringConverter : JsonConverter
{
    /// <summary>
    /// Matches only the exact Dictionary&lt;string, string&gt; type, not derived or other
    /// dictionary types.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(Dictionary<string, string>);
    }

    /// <summary>
    /// Never returns null: a JSON null or any array becomes an empty dictionary. In an object,
    /// numbers are stored through ToString, strings as is and null as a null value; booleans,
    /// nested objects and arrays throw JsonSerializationException. Example:
    /// {"a":1,"b":"x","c":null} gives a="1", b="x", c=null.
    /// </summary>
    public override object ReadJson(
        JsonReader reader,
        Type objectType,
        object existingValue,
        JsonSerializer serializer)
    {
        // Обработка null-токена
        if (reader.TokenType == JsonToken.Null)
        {
            return new Dictionary<string, string>();
        }

        // Обработка пустого массива
        if (reader.TokenType == JsonToken.StartArray)
        {
            // Loading the array consumes it and leaves the reader past the closing bracket. Its
            // contents are discarded, even when the array is not empty.
            var array = JArray.Load(reader);
            return new Dictionary<string, string>();
        }

        // Основная обработка объекта
        if (reader.TokenType != JsonToken.StartObject)
        {
            throw new JsonSerializationException("Ожидался объект JSON");
        }

        var contentJson = JObject.Load(reader);
        var dict = new Dictionary<string, string>();

        foreach (var prop in contentJson.Properties())
        {
            if (prop.Value.Type is JTokenType.Integer or JTokenType.Float)
            {
                dict[prop.Name] = prop.Value.ToString();
            }
            else if (prop.Value.Type == JTokenType.String)
            {
                dict[prop.Name] = (string)prop.Value;
            }
            else if (prop.Value.Type == JTokenType.Null)
            {
                dict[prop.Name] = null;
            }
            else
            {
                throw new JsonSerializationException(
                    $"Некорректный тип {prop.Value.Type} для свойства");
            }
        }

        return dict;
    }

    /// <summary>
    /// Writes every pair as a string property and null values as JSON null. The value is cast to
    /// Dictionary&lt;string, string&gt;.
    /// </summary>
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {

        var dict = (Dictionary<string, string>)value;
        writer.WriteStartObject();

        foreach (var kvp in dict)
        {
            writer.WritePropertyName(kvp.Key);
            writer.WriteValue(kvp.Value);
        }

        writer.WriteEndObject();
    }
}
