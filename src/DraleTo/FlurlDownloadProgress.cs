/*
 * Tracks a download's progress: each DownloadedSize assignment recomputes Progress as a fraction
 * of TotalSize and, about once a second, Speed in bytes per second from the bytes gained since the
 * last sample. TotalSize must be set before the first assignment, because every update divides by
 * it.
 */
using System;
using Android.Runtime;
using CyriLia.Framework;
using CyriLia.Framework.Net;

namespace DraleTo
{
    [Preserve(AllMembers = true)]
    [IxvelioModuleAttributeIoC(SpecificType = typeof(IDownloadProgress))]
    public class FlurlDownloadProgress : IDownloadProgress
    {
        private long downloadedSize;

        private long lastSizeComputed;
        /// <summary>
        /// MinValue marks that no speed sample has been taken yet.
        /// </summary>
        private DateTime lastSpeedComputed = DateTime.MinValue;

        public long TotalSize { get; set; }

        public long DownloadedSize
        {
            get { return downloadedSize; }
            set
            {
                downloadedSize = value;
                UpdateInfos();
            }
        }

        public float Progress { get; set; }

        public float Speed { get; private set; }

        public float SpeedInKb => Speed / 1024;

        public float SpeedInMb => SpeedInKb / 1024;


        private void UpdateInfos()
        {
            Progress = (float) DownloadedSize / TotalSize;
            // The first update only records a sample, so Speed stays 0 until a later update at
            // least one second afterwards.
            if (lastSpeedComputed == DateTime.MinValue)
            {
                //First update
                lastSpeedComputed = DateTime.Now;
                lastSizeComputed = DownloadedSize;
                return;
            }

            var timeDuration = (DateTime.Now - lastSpeedComputed).TotalSeconds;

            // Updates less than a second apart keep the previous Speed; for example, 512000 bytes
            // over 2 seconds gives Speed 256000 and SpeedInKb 250.
            if (timeDuration < 1) return;

            Speed = (float) ((DownloadedSize - lastSizeComputed) / timeDuration);
            lastSizeComputed = DownloadedSize;
            lastSpeedComputed = DateTime.Now;
        }
    }
}
