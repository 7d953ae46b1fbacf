// Stand-in for the base class of a published set of Json.NET converters for Unity types (the
// converters are in src/RenviLia/Json): writes and reads a type as a JSON object of the members
// that GetPropertyNames lists, fields or properties.
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenviLia.Json
{
    public abstract class PartialConverter<T> : JsonConverter
    {
        protected abstract string[] GetPropertyNames();

        public override bool CanConvert(Type objectType) { return objectType == typeof(T); }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            JObject json = JObject.Load(reader);
            object value = Activator.CreateInstance(typeof(T));
            foreach (string name in GetPropertyNames())
            {
                JToken token = json[name];
                if (token == null) continue;
                MemberInfo member = Member(name);
                if (member is FieldInfo field) field.SetValue(value, token.ToObject(field.FieldType, serializer));
                else if (member is PropertyInfo property) property.SetValue(value, token.ToObject(property.PropertyType, serializer));
            }
            return value;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (string name in GetPropertyNames())
            {
                MemberInfo member = Member(name);
                writer.WritePropertyName(name);
                serializer.Serialize(writer, member is FieldInfo field ? field.GetValue(value) : ((PropertyInfo)member).GetValue(value));
            }
            writer.WriteEndObject();
        }

        static MemberInfo Member(string name)
        {
            return (MemberInfo)typeof(T).GetField(name) ?? typeof(T).GetProperty(name);
        }
    }
}
