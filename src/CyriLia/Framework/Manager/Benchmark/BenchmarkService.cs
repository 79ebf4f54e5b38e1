/*
 * Scores how fast device storage is. ProcessCapacity turns the score from CalculateIO into an
 * integer out of 100. CalculateIO gets the file system and device info from the MvvmCross IoC
 * container, writes a generated buffer to a cache file five times and deletes the file after each
 * write. It then maps the average time per round to a score.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework.IO;
using CyriLia.Framework.Utilities;

namespace CyriLia.Framework.Manager.Benchmark
{
    [InstanceIoC]
    public class BenchmarkService : IBenchmarkService
    {
        public async  Task<int> ProcessCapacity()
        {

            // The possible scores 0.2, 0.3, 0.5, 0.6 and 1.0 become 20, 30, 50, 60 or 100 after
            // multiplying and truncating.
            return (int)(await CalculateIO() * 100);

        }

        private Task<long> CalculateProcess()
        {
            return Task.Run(() =>
            {
                Stopwatch watch = new Stopwatch();
                watch.Start();
                for (int r = 0; r < 4; ++r)
                {
                    int i = 100000;
                    double result = 456;
                    while (i > 0)
                    {
                        result = Math.Pow(result, result);
                        i--;
                    }

                }

                watch.Stop();

                return watch.ElapsedMilliseconds / 4;
            });
        }

        private Task<float> CalculateIO()
        {

            return Task.Run(async () =>
            {

                // The file name uses this 36-character GUID string before it is doubled.
                string raw = Guid.NewGuid().ToString();
                IRDPFileSystem fs = Mvx.IoCProvider.Resolve<IRDPFileSystem>();
                IDeviceInfo devInfo = Mvx.IoCProvider.Resolve<IDeviceInfo>();

                string file = fs.Path.Combine(devInfo.CacheDir, raw);

                for (int r = 0; r < 15; r++)
                {
                    // Fifteen doublings give 36 × 32768 = 1,179,648 ASCII characters, which is the
                    // same number of UTF-8 bytes.
                    raw += raw;
                }

                var bytes = System.Text.Encoding.UTF8.GetBytes(raw);

                // Each timed round includes creating the file, writing it, disposing the stream
                // and deleting the file.
                Stopwatch watch = new Stopwatch();
                int total = 5;
                watch.Start();
                for (var i = 0; i < total; i++)
                {


                    using (Stream s = await fs.File.Create(file).ConfigureAwait(false))
                    {
                        await s.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
                    }

                    await fs.File.Delete(file).ConfigureAwait(false);
                }
                watch.Stop();

                float value = 0.0f;

                // This is long integer division, so a total of 160 ms gives an average of 32,
                // which falls into the 0.6 band.
                var avarage = watch.ElapsedMilliseconds / total;

                // The five ranges cover every possible average with no overlap, so exactly one
                // band sets value.
                if (avarage < 25) { value = 1.0f; }
                if (avarage >= 25 && avarage < 35) { value = 0.6f; }
                if (avarage >= 35 && avarage < 38) { value = 0.5f; }
                if (avarage >= 38 && avarage < 42) { value = 0.3f; }
                if (avarage >= 42) { value = 0.2f; }

                return value;

            });
        }
    }
}
