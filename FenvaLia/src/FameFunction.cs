/*
 * Turns fame into tiered weights, uses them to set the fame taken in a rob, and maps a ranking
 * index to a medal count; CalRobFame reads the defender's row from LegionInfo.table.
 */
using System;
using System.Linq;

namespace FenvaLia {
    public class FameFunction {
        /// <summary>
        /// Up to 4000 the weight is fame over 500 rounded up (1200 gives 3, 4000 gives 8); above
        /// that, fixed bands climb from 9 to 18.
        /// </summary>
        public static int GetFameWeight(int fame) {
            if (fame <= 4000) {
                return Convert.ToInt32(Math.Ceiling(fame / 500.0f));
            } else if (fame <= 5000) {
                return 9;
            } else if (fame <= 6000) {
                return 10;
            } else if (fame <= 8000) {
                return 11;
            } else if (fame <= 10000) {
                return 12;
            } else if (fame <= 12000) {
                return 13;
            } else if (fame <= 15000) {
                return 14;
            } else if (fame <= 18000) {
                return 15;
            } else if (fame <= 22000) {
                return 16;
            } else if (fame <= 26000) {
                return 17;
            }
            return 18;
        }

        public static int CalRobFame(int atkFame, int defFame, int defLevel) {
            // A defender level with no table row yields 0, below the floor of 16 used otherwise.
            if (!LegionInfo.table.ContainsKey(defLevel)) {
                return 0;
            }
            LegionInfo info = LegionInfo.table[defLevel];

            int atkWeight = GetFameWeight(atkFame);
            int defWeight = GetFameWeight(defFame);

            // A weight gap under two leaves no adjustment; the sign is negative when the attacker
            // outweighs the defender.
            int extraWeight = 0;
            if ((atkWeight - defWeight) >= 2) {
                extraWeight = -4;
            }
            else if ((defWeight - atkWeight) >= 2) {
                extraWeight = 4;
            }
            // Integer division rounds odd gaps down: attacker weight 10 against 7 gives 3/2 = 1,
            // so 2*1*-4 = -8.
            int reduceWeight = 2 * Math.Abs((atkWeight - defWeight) / 2) * extraWeight;
            return Math.Max(info.baseFame + reduceWeight, 16);
        }

        public static int CalRobSeasonMedalCount(int index) {
            // The top six fall 200 per place from 3700 (index 1 gives 3500); later ranges step
            // down, and indices above 2000 get 0.
            if (index <= 6)
            {
                return 3700 - index * 200;
            }
            else if (index >= 7 && index <= 10)
            {
                return 2400;
            }
            else if (index >= 11 && index <= 15)
            {
                return 2300;
            }
            else if (index >= 16 && index <= 20)
            {
                return 2200;
            }
            else if (index >= 21 && index <= 30) {
                return 2100;
            } else if (index >= 31 && index <= 50) {
                return 2000;
            } else if (index >= 51 && index <= 100) {
                return 1800;
            } else if (index >= 101 && index <= 200) {
                return 1600;
            } else if (index >= 201 && index <= 300) {
                return 1400;
            } else if (index >= 301 && index <= 500) {
                return 1200;
            } else if (index >= 501 && index <= 800) {
                return 1000;
            } else if (index >= 801 && index <= 1000) {
                return 800;
            } else if (index >= 1000 && index <= 1500) {
                return 600;
            } else if (index >= 1501 && index <= 2000) {
                return 400;
            }
            return 0;
        }
    }
}
