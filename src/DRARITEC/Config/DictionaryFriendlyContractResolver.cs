using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Serialization;

namespace DRARITEC.Config
{
    // Dictionaries whose keys are not strings are written as arrays of key/value pairs, since such
    // keys do not survive being turned into property names.
    public class DictionaryFriendlyContractResolver : DefaultContractResolver
    {
        protected override JsonContract CreateContract(Type objectType)
        {
            var dictionary = objectType.GetInterfaces().Concat(new[] { objectType })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            if (dictionary != null && dictionary.GetGenericArguments()[0] != typeof(string))
                return CreateArrayContract(objectType);
            return base.CreateContract(objectType);
        }
    }
}
