/*
 * Converts a price table keyed by transaction type to and from JSON. The outer JSON object is
 * keyed by the encoded transaction type. Each inner object uses the key "f" for the
 * failed-transaction price and integer keys for price ranges. PriceTable handles the outer level
 * and TransactionPrices the inner one.
 */
using Melsano.TelreTo.Api;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using API = Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes
{
    public class PriceTable : Dictionary<API.TransactionTypes, TransactionPrices>
    {

        public PriceTable()
            : base()
        {
        }

        /// <summary>
        /// A null or empty json gives an empty table. If two keys decode to the same transaction
        /// type, Add throws.
        /// </summary>
        public PriceTable(string json)
        {
            if (!string.IsNullOrEmpty(json))
            {
                var model = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, decimal>>>(json);
                foreach (var kv in model)
                {
                    Add(EnumEncoding.GetValue<TransactionTypes>(kv.Key), new TransactionPrices(kv.Value));
                }
            }
        }

        public string ToJson()
        {
            // Keys are encoded with EnumEncoding.GetCode, while the json constructor decodes them
            // with EnumEncoding.GetValue.
            var model = this.ToDictionary(kv => EnumEncoding.GetCode(kv.Key), kv => kv.Value.ToModel());
            var json = JsonConvert.SerializeObject(model);
            return json;
        }
    }


    public class TransactionPrices
    {

        public decimal PricePerFailedTransaction { get; set; }

        /// <summary>
        /// Keys are integers here; the model constructor and ToModel carry them as strings.
        /// </summary>
        public Dictionary<int, decimal> PriceRanges { get; private set; }

        public TransactionPrices()
        {
            PriceRanges = new Dictionary<int, decimal>();
        }

        public TransactionPrices(Dictionary<string, decimal> model)
            : this()
        {
            foreach (var kv in model)
            {
                if (kv.Key == "f")
                {
                    PricePerFailedTransaction = kv.Value;
                }
                else
                {
                    // Any key other than "f" must parse as an int, or int.Parse throws. For
                    // example, {"f":1.5,"100":0.2} sets PricePerFailedTransaction to 1.5 and
                    // PriceRanges[100] to 0.2.
                    PriceRanges[int.Parse(kv.Key)] = kv.Value;
                }
            }
        }

        public Dictionary<string, decimal> ToModel()
        {
            var ret = new Dictionary<string, decimal>();
            // "f" is always written, even when the price is 0, so the returned model always has at
            // least one key.
            ret["f"] = this.PricePerFailedTransaction;
            foreach (var kv in this.PriceRanges)
            {
                ret[kv.Key.ToString()] = kv.Value;
            }
            return ret;
        }


    }

}
