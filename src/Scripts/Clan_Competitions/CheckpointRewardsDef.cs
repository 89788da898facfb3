/*
 * Wraps one checkpoint reward entry from a map, pulling out a loot table id and an icon id after
 * checking that the input is a non-null map.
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
    public class CheckpointRewardsDef
	{
        public const string LOOT_TABLE_ID_PATH                  = "loottableid";
        public const string ICON_ID_PATH                        = "iconid";

        public string LootTableId { get; private set; }
        public string IconId { get; private set; }

        public CheckpointRewardsDef(object data)
        {
            if(data == null)
            {
                throw new ArgumentNullException("data");
            }

            // The result of Data.As must cast to a string-keyed dictionary, so a list or a scalar
            // is rejected here before any field is read.
            if(Data.As(data) as IDictionary<string, object> == null)
            {
                throw new ArgumentException("data is not a map", "data");
            }

            // LootTableId goes through Data.Get while IconId goes through Data.Opt.
            LootTableId = Data.Get<string>(data, LOOT_TABLE_ID_PATH);
            IconId = Data.Opt<string>(data, ICON_ID_PATH);
        }
    }
}
