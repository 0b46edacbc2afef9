// Stands in for the rest of the SimpleJSON library (JSONNode); the parsing is handed to System.Text.Json.
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode
    {
        private readonly JsonElement element;

        private JSONNode(JsonElement element)
        {
            this.element = element;
        }

        public static JSONNode Parse(string aJSON)
        {
            using (var document = JsonDocument.Parse(aJSON))
                return new JSONNode(document.RootElement.Clone());
        }

        // The member of that name, or null.
        public JSONNode this[string aKey]
        {
            get { return element.ValueKind == JsonValueKind.Object && element.TryGetProperty(aKey, out var value) ? new JSONNode(value) : null; }
        }

        // The item at that index, or null.
        public JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < Count && element.ValueKind == JsonValueKind.Array ? new JSONNode(element[aIndex]) : null; }
        }

        // How many items or members; 0 for a single value.
        public int Count
        {
            get
            {
                switch (element.ValueKind)
                {
                    case JsonValueKind.Array: return element.GetArrayLength();
                    case JsonValueKind.Object: return element.EnumerateObject().Count();
                    default: return 0;
                }
            }
        }

        // A string's text, a number, true, false or null as written; "" for an object or array.
        public string Value
        {
            get
            {
                switch (element.ValueKind)
                {
                    case JsonValueKind.String: return element.GetString();
                    case JsonValueKind.Object:
                    case JsonValueKind.Array: return "";
                    default: return element.GetRawText();
                }
            }
        }
    }
}
