/*
 * Builds repeated playback from a sound in the canonical 44-byte WAV layout. The constructor
 * splits the stream into header and sample data. Repeat rewrites the header's size fields and
 * joins the data count times into a SoundPlayer. ComputeIntervalMs then spreads the remaining play
 * time over the remaining repeats, so Repeat must run first to set the end time and counter they
 * share.
 */
using System;
using System.IO;
using System.Linq;
using System.Media;

namespace MSU
{
    public class SoundRepeater
    {
        private const long HEADER_SIZE = 44;
        private const long FILE_SIZE_OFFSET = 4;
        private const long DATA_SIZE_OFFSET = 40;
        private const long BYTES_PER_SEC_OFFSET = 28;

        private byte[] Header;
        private byte[] Data;

        private long EndTicksMs = 0;
        private int RepeatRemain = 0;

        public bool Available { get; private set; } = false;

        public SoundRepeater(Stream stream)
        {
            // A stream shorter than the header leaves Header and Data null and Available false, so
            // callers must check Available before calling Repeat.
            var data_size = stream.Length - HEADER_SIZE;
            if (data_size < 0)
            {
                return;
            }

            Header = new byte[HEADER_SIZE];
            Data = new byte[data_size];

            try
            {
                stream.Read(Header, 0, (int)HEADER_SIZE);
                stream.Read(Data, 0, (int)data_size);
                Available = true;
            }
            catch (Exception)
            {
                // nop
            }
        }

        /// <summary>
        /// Overwrites the shared Header in place, so its size fields always reflect the latest
        /// count; for example 1000 data bytes and count 3 give a data size of 3000 and a file size
        /// of 3044.
        /// </summary>
        public SoundPlayer Repeat(int count, string tag)
        {
            var file_size = HEADER_SIZE + (long)Data.Length * count;
            var data_size = (long)Data.Length * count;
            UpdateLong(FILE_SIZE_OFFSET, file_size);
            UpdateLong(DATA_SIZE_OFFSET, data_size);

            var memory_stream = new MemoryStream();
            memory_stream.Write(Header, 0, (int)HEADER_SIZE);

            foreach (var _ in Enumerable.Range(0, count))
            {
                memory_stream.Write(Data, 0, Data.Length);
            }

            memory_stream.Seek(0, SeekOrigin.Begin);

            EndTicksMs = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond + ComputePlayMs(count);
            RepeatRemain = count;

            return new SoundPlayer(memory_stream) { Tag = tag };
        }

        public int ComputeIntervalMs()
        {
            if (RepeatRemain <= 0)
            {
                return 1;
            }

            // Divides the time left by the repeats left, then counts one down; for example 1500 ms
            // left with 3 remaining gives 500, while a past end time or a used-up counter yields
            // 1.
            var interval = (int)((EndTicksMs - DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) / RepeatRemain);
            RepeatRemain--;

            return Math.Max(1, interval);
        }

        private int ComputePlayMs(int count)
        {
            var bytes_per_sec = ReadLong(BYTES_PER_SEC_OFFSET);
            // Example: 4000 data bytes at 8000 bytes per second, repeated 3 times, gives 1500 ms.
            return (int)((long)Data.Length * 1000 * count / bytes_per_sec);
        }

        private long ReadLong(long offset)
        {
            long value = 0;
            long shift = 1;

            foreach (long i in Enumerable.Range(0, 4))
            {
                value += Header[offset + i] * shift;
                shift *= 256;
            }

            return value;
        }

        /// <summary>
        /// Writes the low four bytes of size in little-endian order; any higher bytes are dropped.
        /// </summary>
        private void UpdateLong(long offset, long size)
        {
            var size_remain = size;
            foreach (long i in Enumerable.Range(0, 4))
            {
                Header[offset + i] = (byte)(size_remain % 256);
                size_remain /= 256;
            }
        }
    }
}
