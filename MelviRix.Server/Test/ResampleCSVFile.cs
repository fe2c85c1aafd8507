/*
 * Writes a thinned copy of a data provider to a CSV file, one row for every resampleInterval. Rows
 * start at the next whole minute after the provider's origin, unless the origin's seconds are
 * already zero. OpenResampler works out the first sample and the step and writes the header.
 * UpdateResampler is called as data grows and writes each due sample, and CloseResampler closes
 * the writer. If no writer was opened, the other two calls do nothing.
 */
using System;

using MelviRix.Data.Core;
using MelviRix.Data.CSVFile;

namespace MelviRix.Server.Test
{
   public class ResampleCSVFile
    {
        CSVWriter resampleWriter;
        /// <summary>
        /// Number of the next sample to write; Int64.MaxValue until a resampler is opened.
        /// </summary>
        long resampleDataNo = System.Int64.MaxValue;
        long resampleDataInterval = 1;

        public ResampleCSVFile()
        {
            resampleWriter = null;
            resampleDataNo = System.Int64.MaxValue;
            resampleDataInterval = 1;
        }

        public void OpenResampler(IDataProvider provider, int resampleInterval, string path)
        {
            // A provider without an origin time or number is ignored, and no file is opened.
            if (provider.OriginTime != DateTime.MinValue && provider.OriginNo != -1)
            {
                long startNo;
                DateTime startTime;
                CalcStart(provider, out startNo, out startTime);

                CSVFileSetting fileSetting = new CSVFileSetting();
                fileSetting.StartUser = "";
                fileSetting.StopUser = "";
                fileSetting.StartTime = startTime;

                resampleWriter = new CSVWriter(fileSetting);

                if (resampleWriter.Open(path))
                {
                    resampleWriter.WriteHeader(provider, null);
                }
                else
                {
                    resampleWriter = null;
                }

                // Step in samples between rows; for example, 60 / 1 gives a row every 60 samples.
                // The step must be at least 1 for UpdateResampler's loop to advance.
                resampleDataInterval = (int)(resampleInterval / provider.Interval);
                resampleDataNo = startNo;

            }
        }


        public void CloseResampler()
        {
            if (resampleWriter != null)
            {
                resampleWriter.Close();
                resampleWriter = null;
            }

        }

        public void UpdateResampler(IDataProvider provider)
        {
            if (resampleWriter != null)
            {
                // Writes every due sample already available, catching up several rows at once when
                // data arrives in a burst; the next due number is kept for later calls.
                while(provider.NextNo > resampleDataNo)
                {
                    resampleWriter.AppendOneData(provider, resampleDataNo, null);
                    resampleDataNo += resampleDataInterval;
                }
            }
        }

        private void CalcStart(IDataProvider provider, out long startNo, out DateTime startTime)
        {
            startTime = provider.OriginTime;
            startNo = provider.OriginNo;

            // Example: an origin at 45 seconds with a 1 s interval moves the start to the next
            // minute at 0 seconds and 15 samples later. An origin at 0 seconds is used as is.
            int diff = startTime.Second;
            if (diff != 0)
            {
                DateTime firstMinute = startTime.AddMinutes(1);
                startTime = new DateTime(firstMinute.Year, firstMinute.Month, firstMinute.Day, firstMinute.Hour, firstMinute.Minute, 0);
                startNo = startNo + (int)((60 - diff) / provider.Interval);
            }
        }
    }
}
