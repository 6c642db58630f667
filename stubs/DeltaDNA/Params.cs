// Stand-in for the deltaDNA SDK (DeltaDNA.Params, Product, GameEvent): event parameters kept as given, in deltaDNA's event layout.
using System.Collections.Generic;

namespace DeltaDNA
{
    public class Params
    {
        protected readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Params AddParam(string key, object value)
        {
            values[key] = value;
            return this;
        }

        /// <summary>The parameters as a dictionary; nested Params become dictionaries too.</summary>
        public Dictionary<string, object> AsDictionary()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> pair in values)
            {
                result[pair.Key] = Plain(pair.Value);
            }
            return result;
        }

        internal static object Plain(object value)
        {
            Params nested = value as Params;
            if (nested != null)
            {
                return nested.AsDictionary();
            }
            List<object> list = value as List<object>;
            if (list != null)
            {
                List<object> copy = new List<object>();
                foreach (object item in list)
                {
                    copy.Add(Plain(item));
                }
                return copy;
            }
            return value;
        }
    }

    public class Product : Params
    {
        public Product SetRealCurrency(string type, int amount)
        {
            Dictionary<string, object> realCurrency = new Dictionary<string, object>();
            realCurrency["realCurrencyType"] = type;
            realCurrency["realCurrencyAmount"] = amount;
            values["realCurrency"] = realCurrency;
            return this;
        }

        public Product AddVirtualCurrency(string name, string type, int amount)
        {
            Dictionary<string, object> currency = new Dictionary<string, object>();
            currency["virtualCurrencyName"] = name;
            currency["virtualCurrencyType"] = type;
            currency["virtualCurrencyAmount"] = amount;
            Dictionary<string, object> entry = new Dictionary<string, object>();
            entry["virtualCurrency"] = currency;
            ListOf("virtualCurrencies").Add(entry);
            return this;
        }

        public Product AddItem(string name, string type, int amount)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["itemName"] = name;
            item["itemType"] = type;
            item["itemAmount"] = amount;
            Dictionary<string, object> entry = new Dictionary<string, object>();
            entry["item"] = item;
            ListOf("items").Add(entry);
            return this;
        }

        private List<object> ListOf(string key)
        {
            object existing;
            if (!values.TryGetValue(key, out existing) || !(existing is List<object>))
            {
                existing = new List<object>();
                values[key] = existing;
            }
            return (List<object>)existing;
        }
    }

    public class GameEvent
    {
        private readonly Params parameters = new Params();

        public GameEvent(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public GameEvent AddParam(string key, object value)
        {
            parameters.AddParam(key, value);
            return this;
        }

        /// <summary>{"eventName": name, "eventParams": {...}}.</summary>
        public Dictionary<string, object> AsDictionary()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            result["eventName"] = Name;
            result["eventParams"] = parameters.AsDictionary();
            return result;
        }
    }
}
