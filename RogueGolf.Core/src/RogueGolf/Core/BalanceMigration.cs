using System.Collections.Generic;
using System;

namespace RogueGolf.Core
{
    // These replacements apply only to unchanged original values, and only
    // when the migration has not been applied yet.
    public static class BalanceMigration
    {
        /// <summary>
        /// Returns how many keys were rewritten. Absent keys are skipped and never added.
        /// </summary>
        public static int Apply0101(IDictionary<string, float> values,bool alreadyApplied)
        {
            if(alreadyApplied)return 0;int changed=0;
            // A key is replaced only when its value still equals the old default exactly.
            void Replace(string key,float before,float after){float current;if(values.TryGetValue(key,out current)&&current==before){values[key]=after;changed++;}}
            // Exact equality deliberately leaves changed configuration untouched.
            Replace("TimedLow",.6f,.35f); Replace("TimedHigh",1.5f,2f);
            // These keys follow the "id.Parameter" form that CanonicalCatalog.Create reads tuning
            // from.
            Replace("glass_cannon.Outgoing",1.5f,2f); Replace("glass_cannon.Incoming",1.5f,2f);
            Replace("golf_kart_warfare.TrafficRate",2f,3f);
            Replace("friendly_fire_sale.Outgoing",2f,2.5f); Replace("total_war.Ammo",8f,7f);
            return changed;
        }
    }
}
