// Stand-in for Config.Net: builds an object of a settings interface whose properties read and write a JSON file
using System.ComponentModel;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Config.Net;

public class ConfigurationBuilder<T> where T : class
{
    private string path;

    public ConfigurationBuilder<T> UseJsonFile(string jsonFilePath)
    {
        path = jsonFilePath;
        return this;
    }

    public T Build() => (T)JsonSection.Create(typeof(T), new JsonStore(path), []);
}

internal class JsonStore(string path)
{
    private JObject root;
    public static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new StringEnumConverter() } });

    public JObject Root => root ??= File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, Root.ToString());
    }
}

// One interface (or nested section) of the file; keys is the path of section names from the root.
public class JsonSection : DispatchProxy
{
    private JsonStore store;
    private string[] keys;
    private readonly Dictionary<string, object> sections = new();

    internal static object Create(Type type, JsonStore store, string[] keys)
    {
        var proxy = (JsonSection)DispatchProxy.Create(type, typeof(JsonSection));
        proxy.store = store;
        proxy.keys = keys;
        return proxy;
    }

    private JObject Section(bool create)
    {
        var o = store.Root;
        foreach (var k in keys)
        {
            if (o[k] is not JObject c)
            {
                if (!create) return null;
                o[k] = c = new JObject();
            }
            o = c;
        }
        return o;
    }

    protected override object Invoke(MethodInfo method, object[] args)
    {
        var name = method.Name.Substring(4);
        var prop = method.DeclaringType!.GetProperty(name)!;
        if (method.Name.StartsWith("set_"))
        {
            Section(true)[name] = args[0] == null ? JValue.CreateNull() : JToken.FromObject(args[0], JsonStore.Serializer);
            store.Save();
            return null;
        }
        var type = prop.PropertyType;
        if (type.IsInterface && !typeof(System.Collections.IEnumerable).IsAssignableFrom(type))
        {
            if (!sections.TryGetValue(name, out var s)) sections[name] = s = Create(type, store, [.. keys, name]);
            return s;
        }
        var token = Section(false)?[name];
        if (token == null || token.Type == JTokenType.Null)
        {
            var def = prop.GetCustomAttribute<DefaultValueAttribute>()?.Value;
            token = def == null ? null : JToken.FromObject(def);
        }
        return token == null ? (type.IsValueType ? Activator.CreateInstance(type) : null) : token.ToObject(type, JsonStore.Serializer);
    }
}
