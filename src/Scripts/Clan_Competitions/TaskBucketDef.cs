/*
 * Holds one task bucket's settings read from a map: a helpable flag, an argument string, and a
 * minimum and maximum amount. ToMap writes them back and leaves out any value that equals its
 * default.
 */
using Core.JSON;
using Core.Utils;
using Core;
using gs;
using Talrora.DataModel;
using System.Collections.Generic;
using System;
using gs.data;

namespace Talrora.Social.Competitions
{
    public class TaskBucketDef : IMappable
    {
        public const string HELPABLE_PATH       = "helpable";
        public const string ARGUMENT_PATH       = "argument";
        public const string MIN_AMOUNT_PATH     = "min";
        public const string MAX_AMOUNT_PATH     = "max";
        /// <summary>
        /// One default serves both amounts: it is used when min or max is absent on read, and it is
        /// the value ToMap omits, so a missing key and a stored 1 load the same way.
        /// </summary>
        private const int DEFAULT_AMOUNT      = 1;

        public bool Helpable                    { get; private set; }
        public string Argument                  { get; private set; }
        public int MinAmount                    { get; private set; }
        public int MaxAmount                    { get; private set; }

        public bool Dirty                       { get; set; }


        public TaskBucketDef(object data)
        {
            if(data == null)
            {
                throw new ArgumentNullException("data");
            }

            if(Data.As(data) as IDictionary<string, object> == null)
            {
                throw new ArgumentException("data is not a map", "data");
            }

            Helpable = Data.Opt(data, HELPABLE_PATH, false);
            Argument = Data.Opt<string>(data, ARGUMENT_PATH);
            MinAmount = Data.Opt(data, MIN_AMOUNT_PATH, DEFAULT_AMOUNT);
            // The minimum and maximum are read independently, each falling back to 1.
            MaxAmount = Data.Opt(data, MAX_AMOUNT_PATH, DEFAULT_AMOUNT);
        }

        public IDictionary<string, object> ToMap()
        {
            var mapRoot = Data.Obj();

            // false, a null or empty argument, and amounts of 1 are marked by their predicates as
            // values not to write, matching the read defaults.
            GSUtils.Set(mapRoot, HELPABLE_PATH, Helpable, false.Equals);
            GSUtils.Set(mapRoot, ARGUMENT_PATH, Argument, string.IsNullOrEmpty);
            GSUtils.Set(mapRoot, MIN_AMOUNT_PATH, MinAmount, DEFAULT_AMOUNT.Equals);
            GSUtils.Set(mapRoot, MAX_AMOUNT_PATH, MaxAmount, DEFAULT_AMOUNT.Equals);

            return mapRoot;
        }
    }
}
