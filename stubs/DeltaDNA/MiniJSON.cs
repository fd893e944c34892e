// Stand-in for DeltaDNA's MiniJSON: Serialize hands on to System.Text.Json (values written by their run-time type).
namespace DeltaDNA.MiniJSON
{
    public static class Json
    {
        public static string Serialize(object obj) => System.Text.Json.JsonSerializer.Serialize(obj, obj?.GetType() ?? typeof(object));
    }
}
