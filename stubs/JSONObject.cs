// Replacement for the JSONObject library (no registry serves it), over System.Text.Json.Nodes:
// the members the game calls.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

public class JSONObject
{
    private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    private readonly JsonNode _node;

    public JSONObject()
    {
        _node = new JsonObject();
    }

    public JSONObject(string json)
    {
        _node = JsonNode.Parse(json);
    }

    private JSONObject(JsonNode node)
    {
        _node = node;
    }

    public void AddField(string name, string value) => _node[name] = value;
    public void AddField(string name, bool value) => _node[name] = value;
    public void AddField(string name, int value) => _node[name] = value;
    public void AddField(string name, long value) => _node[name] = value;
    public void AddField(string name, float value) => _node[name] = JsonNode.Parse(value.ToString("R", CultureInfo.InvariantCulture));
    public void AddField(string name, decimal value) => _node[name] = value;

    /// <summary>
    /// The field's value, or null when the field is missing.
    /// </summary>
    public JSONObject this[string name] =>
        _node is JsonObject o && o.TryGetPropertyValue(name, out JsonNode value) ? new JSONObject(value) : null;

    public bool HasField(string name) => _node is JsonObject o && o.ContainsKey(name);

    public string str => _node is JsonValue v && v.TryGetValue(out string s) ? s : null;

    public bool b => _node is JsonValue v && v.TryGetValue(out bool value) && value;

    public int ToInt() => (int) ToDecimal();

    public float ToFloat() => (float) ToDecimal();

    /// <summary>
    /// Numbers or numeric strings; anything else is 0.
    /// </summary>
    public decimal ToDecimal()
    {
        string text = _node is JsonValue v && v.TryGetValue(out string s) ? s : _node?.ToJsonString();
        return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal d) ? d : 0m;
    }

    public override string ToString() => _node?.ToJsonString(Options) ?? "null";
}
