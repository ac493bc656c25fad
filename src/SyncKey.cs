/*
 * Packs a seed, width index, level, strictness and a coarse clock reading into one long and
 * unpacks them again. Encode places each value's low bits at the set bits of its mask, and on even
 * milliseconds mirrors the bits and sets a direction flag. Decode reads that flag, undoes the
 * mirror, can reject keys whose clock reading is too far from now, then fills the properties.
 * Values come back intact only if the masks share no bits.
 */
using System;
using System.Linq;

namespace MSU
{
    public class SyncKey
    {
        private const long MASK_SEED = 195155792726683061;
        private const long MASK_WDTH = 35734127903232;
        private const long MASK_LEVL = 134742016;
        private const long MASK_STCT = 8589934656;
        private const long MASK_TIME = 93038840572448778;
        private const long MASK_DRCT = 288230376151711744;    // 0000010000000000000000000000000000000000000000000000000000000000

        public int RandomSeed { get; set; }

        public int PanelWidthIndex { get; set; }

        public Level PanelLevel { get; set; }

        public Strictness PanelStrictness { get; set; }

        public long KeyValue { get; set; }

        /// <summary>
        /// Ends as 2 raised to the number of set bits in MASK_TIME, so a clock reading taken modulo
        /// it fits exactly in those bits.
        /// </summary>
        private int TimeWeight;

        public SyncKey()
        {
            // 判定用に 2 の累乗でマスクされた最小の値を探す
            TimeWeight = 1;
            for (var time = MASK_TIME; 0 < time; time /= 2)
            {
                if (time % 2 == 1)
                {
                    TimeWeight *= 2;
                }
            }
        }

        /// <summary>
        /// Encode panel feature
        /// </summary>
        public void Encode()
        {
            long keyValue = 0;

            // Walks the mask from its lowest bit and puts the next low bit of value at each set
            // bit, dropping any bits of value beyond the mask's set-bit count; mask 0b1010 with
            // value 3 adds 0b1010.
            void addWithMask(long mask, int value)
            {
                long bit = 1;
                for (var _mask = mask; 0 < _mask; _mask /= 2)
                {
                    if (0 < _mask % 2)
                    {
                        keyValue += bit * (value % 2);
                        value /= 2;
                    }

                    bit *= 2;
                }
            }

            addWithMask(MASK_SEED, RandomSeed);
            addWithMask(MASK_WDTH, PanelWidthIndex);
            addWithMask(MASK_LEVL, PanelLevel.IntValue);
            addWithMask(MASK_STCT, PanelStrictness.IntValue);
            addWithMask(MASK_TIME, GetTotalMinMod());

            // Mirroring and the flag must come after every field, because ReverseBits discards
            // bits at and above the flag's position.
            if (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond % 2 == 0)
            {
                // 偶数ミリ秒の場合、先頭と末尾を対称にして判別できるようにする
                keyValue = ReverseBits(keyValue);
                addWithMask(MASK_DRCT, 1);
            }

            KeyValue = keyValue;
        }

        /// <summary>
        /// Decode panel feature
        /// </summary>
        /// <param name="anytime">含む時刻を限定しない</param>
        /// <returns>False if the time is different from the creation time.</returns>
        public bool Decode(bool anytime)
        {
            // Accepts a key made up to three 30-second periods before, or one period after, the
            // current period.
            bool isSameTime(int keyTime, int currentTime)
            {
                // 端数の分、進む方向と戻る方向を許す
                var timeDiff = currentTime - keyTime;
                return -1 <= timeDiff && timeDiff <= 3;
            }

            var keyValue = KeyValue;

            // Reads the captured keyValue variable, so it sees the value after unmirroring; mask
            // 0b1010 applied to 0b1010 yields 3.
            int extractWithMask(long mask)
            {
                int value = 0;
                long shift = 1;
                var source = keyValue;
                for (var _mask = mask; 0 < _mask; _mask /= 2)
                {
                    if (0 < _mask % 2)
                    {
                        value += (int)(shift * (source % 2));
                        shift *= 2;
                    }

                    source /= 2;
                }

                return value;
            }

            int shiftTime(int time)
            {
                // Adds half a cycle so readings on either side of the wraparound compare as
                // neighbours; with a cycle of 16, key 15 and current 1 fail directly but shift to
                // 7 and 9, two apart.
                return (time + TimeWeight / 2) % TimeWeight;
            }

            // The flag is read before unmirroring because ReverseBits discards it.
            var isReversed = extractWithMask(MASK_DRCT) != 0;
            if (isReversed)
            {
                keyValue = ReverseBits(keyValue);
            }

            if (!anytime)
            {
                var keyMod = extractWithMask(MASK_TIME);
                var currentMod = GetTotalMinMod();
                if (!isSameTime(keyMod, currentMod) && !isSameTime(shiftTime(keyMod), shiftTime(currentMod)))
                {
                    return false;
                }
            }

            RandomSeed = extractWithMask(MASK_SEED);
            PanelWidthIndex = extractWithMask(MASK_WDTH);
            PanelLevel = new Level { IntValue = extractWithMask(MASK_LEVL) };
            PanelStrictness = new Strictness { IntValue = extractWithMask(MASK_STCT) };

            return true;
        }

        /// <summary>
        /// 時刻情報のビットを取り出す
        /// </summary>
        private int GetTotalMinMod()
        {
            // Counts whole 30-second periods of the local clock and keeps the count modulo
            // TimeWeight.
            return (int)(DateTime.Now.Ticks / (TimeSpan.TicksPerMillisecond * 1000 * 30)) % TimeWeight;
        }

        private long ReverseBits(long source)
        {
            // Mirrors the bits below the MASK_DRCT bit: with four such bits 0b0011 becomes 0b1100.
            long srcMask = MASK_DRCT;
            long srcValue = source;
            long reversed = 0;
            while (srcMask % 2 == 0)
            {
                srcMask /= 2;
                reversed *= 2;
                reversed += srcValue % 2;
                srcValue /= 2;
            }

            return reversed;
        }
    }
}
