/*
 * Holds Json.NET converters for Unity value types. Most subclass PartialConverter<T> and only
 * supply the member names handed to it. DictionaryConverter writes Dictionary or IDictionary
 * values as a JSON array of Key/Value objects and rebuilds them from that format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace RenviLia.Json
{
    public class BoundsConverter : PartialConverter<Bounds>
    {
        void PreserveProperties()
        {
            var bounds = new Bounds();
            bounds.center = bounds.center;
            bounds.extents = bounds.extents;
        }

        protected override string[] GetPropertyNames()
        {
            return new[] { "center", "extents" };
        }
    }


    public class ColorConverter : PartialConverter<Color>
    {
        protected override string[] GetPropertyNames()
        {
            return new[] { "r", "g", "b", "a" };
        }
    }

    // Converts Dictionary or IDictionary into a array of pair.
    public class DictionaryConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            if (!objectType.IsGenericType)
                return false;

            var genericTypeDefinition = objectType.GetGenericTypeDefinition();
            // Only these two exact generic definitions match, so other dictionary types such as
            // SortedDictionary are not handled here.
            return genericTypeDefinition == typeof (Dictionary<,>) || genericTypeDefinition == typeof (IDictionary<,>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            // An IDictionary<,> interface cannot be instantiated, so a Dictionary with the same
            // type arguments is created in its place.
            var dict = Activator.CreateInstance(objectType.IsInterface ? typeof(Dictionary<,>).MakeGenericType(objectType.GetGenericArguments()) : objectType) as System.Collections.IDictionary;
            var arguments = objectType.GetGenericArguments();
            // The input must be an array like [{"Key":"a","Value":1}]. Each key and value is
            // converted to the matching generic argument type through the serializer.
            foreach (JObject pair in JArray.Load(reader))
            {
                var key = pair["Key"].ToObject(arguments[0], serializer);
                var value = pair["Value"].ToObject(arguments[1], serializer);
                // For a duplicate key the first pair wins, and later pairs are logged and dropped.
                if (!dict.Contains(key))
                {
                    dict.Add(key, value);
                }
                else
                {
                    Debug.LogWarningFormat("Ignore pair with repeat key: {0}", pair.ToString(Formatting.None));
                }
            }
            return dict;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Enumerating the dictionary as plain objects makes the serializer write a list of
            // entries instead of a JSON object. This produces the array shape that ReadJson reads
            // back.
            serializer.Serialize(writer, (value as System.Collections.IDictionary).Cast<object>());
        }
    }


    public class Matrix4x4Converter : PartialConverter<Matrix4x4>
    {
        protected override string[] GetPropertyNames()
        {
            string[] _indexes =  new[] { "0", "1", "2", "3" };
            // Builds all sixteen names in row-major order: m00, m01, m02, m03, m10, and so on up
            // to m33.
            return _indexes.SelectMany(row => _indexes.Select(column => "m" + row + column)).ToArray();
        }
    }


    public class QuaternionConverter : PartialConverter<Quaternion>
    {
        protected override string[] GetPropertyNames()
        {
            return new[] { "x", "y", "z", "w" };
        }
    }


    public class RectConverter : PartialConverter<Rect>
    {
        protected override string[] GetPropertyNames()
        {
            return new[] { "x", "y", "width", "height" };
        }
    }


    public class RectOffsetConverter : PartialConverter<RectOffset>
    {
        protected override string[] GetPropertyNames()
        {
            return new[] { "left", "right", "top", "bottom" };
        }
    }


    public class Vector2Converter : PartialConverter<Vector2>
    {
        protected override string[] GetPropertyNames()
        {
            return new[] { "x", "y" };
        }
    }


    public class Vector3Converter : PartialConverter<Vector3>
    {
        protected override string[] GetPropertyNames()
        {
            return new[] { "x", "y", "z" };
        }
    }


    public class Vector4Converter : PartialConverter<Vector4>
    {
        protected override string[] GetPropertyNames()
        {
            return new[] { "x", "y", "z", "w" };
        }
    }
}
