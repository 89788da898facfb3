using System;
using System.Collections.Generic;
using gs.data;

namespace Talrora.Social.Inbox
{
    /// <summary>   A gift consisting of resources. </summary>
    public class Gift
    {
        /// <summary>   The path within the gift data where the type should be found. </summary>
        private const string TYPE_PATH = "subType";
        /// <summary>   The path within the gift data where the quantity should be found. </summary>
        private const string QUANTITY_PATH = "quantity";
        /// <summary>   The path within the gift data where the feely purchased flag should be found. </summary>
        private const string IS_FREE_PATH = "isFree";

        /// <summary>   Construct a new Gift. </summary>
        /// <param name="type">     The type (name) of the resource sent. </param>
        /// <param name="quantity"> The quantity of resource. </param>
        /// <param name="isFree">   If the resource is free-to-play. </param>
        public Gift(string type, long quantity, bool isFree = true)
        {
            // The values are not validated, so any type, any quantity including zero or negative,
            // and either flag are accepted.
            Type = type;
            Quantity = quantity;
            IsFree = isFree;
        }

        /// <summary>   Gets the type of resource. </summary>
        /// <value> The type of resource. </value>
        public string Type { get; private set; }

        /// <summary>   Gets the quantity of resource sent by this gift. </summary>
        /// <value> The quantity of resource. </value>
        public long Quantity { get; private set; }

        /// <summary>   Gets a value indicating whether the gift. </summary>
        /// <value> True if the gift is free, false if it is purchased. </value>
        public bool IsFree { get; private set; }

        /// <summary>   Construct a new Gift from a JSON payload. </summary>
        /// <exception cref="ArgumentException">    Thrown when an argument is not valid. </exception>
        /// <param name="json"> The JSON. </param>
        /// <returns>   A Gift. </returns>
        public static Gift FromJson(object json)
        {
            // Returns null rather than throwing when any key is missing. This is how a message
            // without a gift is represented.
            if (!Data.Has(json, TYPE_PATH) || !Data.Has(json, QUANTITY_PATH) || !Data.Has(json, IS_FREE_PATH))
                return null;

            // Keys that are present but hold the wrong type end up here and are rethrown as
            // ArgumentException with the cause attached.
            try
            {
                return new Gift(
                    Data.Get<string>(json, TYPE_PATH),
                    Data.Get<long>(json, QUANTITY_PATH),
                    Data.Get<bool>(json, IS_FREE_PATH));
            }
            catch(Exception e)
            {
                throw new ArgumentException("Invalid JSON", "json", e);
            }
        }

        /// <summary>
        /// Writes the same three keys that FromJson requires. CommonInboxMessages sends this as the
        /// message data.
        /// </summary>
        public IDictionary<string, object> ToJson()
        {
            return new Dictionary<string, object>()
            {
                { TYPE_PATH, Type },
                { QUANTITY_PATH, Quantity },
                { IS_FREE_PATH, IsFree }
            };
        }
    }
}
