/*
 * Maps remaining time to an envelope: Pulse gives three 0.3-long sine bumps starting 0, 0.5 and
 * 1.0 after remaining was 2.0, and Opacity smoothsteps over the last 0.65.
 */
using System;

namespace RogueGolf.CustomItems
{
    public static class GreenFieldEnvelope
    {
        public static float Pulse(double remaining)
        {
            var age=2.0-remaining; if(age<0||age>=1.3)return 0;
            int index=(int)(age/.5); if(index>=3)return 0;
            var phase=(age-index*.5)/.3; return phase<1?(float)Math.Sin(phase*Math.PI):0;
        }
        public static float Opacity(double remaining)
        {
            float p=(float)Math.Max(0,Math.Min(1,remaining/.65)); return p*p*(3-2*p);
        }
    }
}
