/*
 * Once registered with JavaScriptSerializer, this converter lets it write an ExpandoObject as a
 * JSON object by giving the object's members as a plain dictionary.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace PrineVia.Client
{
    public class ExpandoJSONConverter : JavaScriptConverter
    {
        public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
        {
            var result = new Dictionary<string, object>();
            // ExpandoObject implements IDictionary<string, object>, so the cast gives its members
            // by name; the values are copied as references and then serialized by the serializer.
            var dictionary = obj as IDictionary<string, object>;
            foreach (var item in dictionary)
            {
                result.Add(item.Key, item.Value);
            }
            return result;
        }

        public override IEnumerable<Type> SupportedTypes
        {
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<Type>(new List<Type>(new[] { typeof(System.Dynamic.ExpandoObject) })); }
        }
    }
}
