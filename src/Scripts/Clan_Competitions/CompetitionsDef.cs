/*
 * Reads the competitions config map into league definitions keyed by string, after checking that
 * the input is a non-null map.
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
    public class CompetitionsDef
    {
        private const string LEAGUES_PATH                   = "leagues";


        public IDictionary<string, LeagueDef> Leagues { get; private set; }

        public CompetitionsDef(object data)
        {
            if(data == null)
            {
                throw new ArgumentNullException("data");
            }

            if(Data.As(data) as IDictionary<string, object> == null)
            {
                throw new ArgumentException("data is not a map", "data");
            }

            // Each league entry is parsed by LeagueDef, which throws on a null or non-map entry;
            // with no leagues key the table is empty.
            Leagues = GSUtils.OptDictionary(data, LEAGUES_PATH, x => new LeagueDef(x), new Dictionary<string, LeagueDef>());
        }
    }
}
