/*
 * Feeds each condition checker a series of single-channel samples and checks at which data number,
 * and at what time, it first reports a match. ConditionRun writes one sample a second into a real
 * data file through FileDataProvider and asks the checker after every write. The tests build
 * 30-value series with MakeValues and pass them through the FirstMatch helper, which also checks
 * the reported time. The Peak2Peak case runs ConditionRun in a second AppDomain whose
 * configuration file picks that algorithm. ConditionRun derives from MarshalByRefObject so that it
 * can be called across that domain boundary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelviRix.Data.Core;
using MelviRix.Data.Provider;
using MelviRix.Test.Condition;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// Records one channel through FileDataProvider, one data number a second from T0, and asks a
    /// checker after each sample, as TempUpTest does; returns the first number found to match.
    /// </summary>
    public class ConditionRun : MarshalByRefObject
    {
        /// <summary>
        /// Origin time of data number 0; at one sample a second, number n lies at T0 + n seconds,
        /// which is how the tests derive the expected match times.
        /// </summary>
        public static readonly DateTime T0 = new DateTime(2024, 5, 6, 7, 0, 0);

        /// <summary>3 samples 2 s apart, none may differ from the next by 1 or more.</summary>
        public long FirstMatch(string checkerType, int runSeconds, double[] values, out DateTime meetTime)
        {
            // RunTime comes from the caller, while the window shape (3 samples, 2 numbers apart)
            // is the same for every checker run here.
            var setting = new ConditionSetting
            {
                RunTime = TimeSpan.FromSeconds(runSeconds),
                SampleDataNum = 3,
                SampleDataInterval = 2,
                SampleTimePercent = 0,
                WithoutTempUp = false,
                WithoutObviousChange = true
            };
            // A new temp folder per run, so runs in either AppDomain never write to the same file.
            string path = Path.Combine(TestHelper.NewTempDir(), "Cond_1_x.ptf");
            // One tag only, so each record holds just this channel's status and value.
            var tags = new List<TagInfo> { new TagInfo { channelInfo = new ChannelInfo { no = 1, type = 1032 } } };
            // memory holds the last 3 numbers only, so older samples come from the file
            var provider = new FileDataProvider(tags, 0, T0, 1, 3, true, false, true, null);
            // OpenWriter is given an existing empty file, and the header goes in under the
            // file-name mutex, the same lock every data write below takes.
            File.Create(path).Close();
            provider.OpenWriter(path);
            FileMutexExecutor.MutexExec(Path.GetFileName(path), () => provider.WriteInfo());

            // The checker class is looked up by name under MelviRix.Test.Condition in the assembly
            // that holds ConditionSetting; an unknown name gives a null type, and CreateInstance
            // then throws.
            var checker = (ConditionCheckBase)Activator.CreateInstance(typeof(ConditionSetting).Assembly.GetType("MelviRix.Test.Condition." + checkerType));
            // Setup gets the channel index list, the window settings and the file path, since
            // older samples are read back from that file.
            checker.Setup(new List<short> { 0 }, setting, path);
            meetTime = DateTime.MinValue;
            for (int no = 0; no < values.Length; no++)
            {
                // Each record is 10 bytes: two zero status bytes, then the value as an 8-byte
                // double at offset 2.
                byte[] record = new byte[10];
                BitConverter.GetBytes(values[no]).CopyTo(record, 2);
                provider.AppendData(no, record);
                // The sample reaches the file before the checker runs, so a checker that reads
                // from the file already sees it.
                FileMutexExecutor.MutexExec(Path.GetFileName(path), () => provider.WriteData());
                // MeetCondition sets meetTime on every call, so after a -1 return it holds
                // whatever the last call gave.
                if (checker.MeetCondition(provider, out meetTime))
                {
                    // The writer is closed on both exits so the file is released before the next
                    // run.
                    provider.CloseWriter();
                    return no;
                }
            }
            provider.CloseWriter();
            return -1;
        }
    }

    /// <summary>
    /// Shares the LogWriter collection with DataFileTests, so xUnit runs these classes one after
    /// the other and not in parallel.
    /// </summary>
    [Collection("LogWriter")]
    public class ConditionCheckTests
    {
        /// <summary>Rises 0.4 a second up to 4, then stays.</summary>
        private static readonly double[] SlowRise = MakeValues(n => Math.Min(0.4 * n, 4));

        /// <summary>
        /// Gives values for n = 0 to 29; a checker that never matches returns -1 after the
        /// thirtieth sample.
        /// </summary>
        private static double[] MakeValues(Func<int, double> f)
        {
            double[] values = new double[30];
            for (int n = 0; n < values.Length; n++)
            {
                values[n] = f(n);
            }
            return values;
        }

        private static long FirstMatch(string checkerType, int runSeconds, double[] values, DateTime expectedTime)
        {
            DateTime meetTime;
            long no = new ConditionRun().FirstMatch(checkerType, runSeconds, values, out meetTime);
            // The time is checked only on a match, because on a miss meetTime holds whatever the
            // checker last set.
            if (no >= 0)
            {
                Assert.Equal(expectedTime, meetTime);
            }
            return no;
        }

        [Fact]
        public void EachCheckerMeetsItsConditionAtTheFirstSampleThatSatisfiesIt()
        {
            double[] step = MakeValues(n => Math.Min(n, 10));
            // step rises by 1 a second up to 10 and then stays flat; the timed checker matches
            // once 5 s have run, at data number 5, which is T0 + 5 s.
            Assert.Equal(5, FirstMatch("ConditionCheckTimeSpecified", 5, step, ConditionRun.T0.AddSeconds(5)));
            // samples 10, 12, 14 are the first three equal ones
            Assert.Equal(14, FirstMatch("ConditionCheckTempUpWithoutTime", 0, step, ConditionRun.T0.AddSeconds(14)));
            // The window is steady from number 14 on, yet the expected match comes at 20, the end
            // of the 20 s run time.
            Assert.Equal(20, FirstMatch("ConditionCheckTempUpWithTime", 20, step, ConditionRun.T0.AddSeconds(20)));
            // In a series of plain n, neighbours in every window differ by 2, so no window passes
            // and -1 comes back after all 30 samples.
            Assert.Equal(-1, FirstMatch("ConditionCheckTempUpWithoutTime", 0, MakeValues(n => n), DateTime.MinValue));
        }

        [Fact]
        public void CheckAlgorithmSettingPicksDot2DotOrPeak2Peak()
        {
            // neighbours differ by 0.8, so Dot2Dot passes with the first full window; Peak2Peak
            // needs the window's span below 1: first at 12 (3.2, 4, 4)
            Assert.Equal(4, FirstMatch("ConditionCheckTempUpWithoutTime", 0, SlowRise, ConditionRun.T0.AddSeconds(4)));

            string config = Path.Combine(TestHelper.NewTempDir(), "peak.config");
            // The configuration file holds only CheckAlgorithm=Peak2Peak, and only the new domain
            // reads it.
            File.WriteAllText(config, "<configuration><appSettings><add key=\"CheckAlgorithm\" value=\"Peak2Peak\"/></appSettings></configuration>");
            // ApplicationBase is the test bin folder, so the new domain can load the test assembly
            // and the assemblies it uses.
            AppDomain domain = AppDomain.CreateDomain("Peak2Peak", null, new AppDomainSetup { ApplicationBase = TestHelper.BinDir, ConfigurationFile = config });
            try
            {
                // ConditionRun is created inside the new domain and a proxy comes back; FirstMatch
                // runs there, and the out time is marshalled back.
                var run = (ConditionRun)domain.CreateInstanceAndUnwrap(typeof(ConditionRun).Assembly.FullName, typeof(ConditionRun).FullName);
                DateTime meetTime;
                Assert.Equal(12, run.FirstMatch("ConditionCheckTempUpWithoutTime", 0, SlowRise, out meetTime));
            }
            finally
            {
                // Unloading in finally drops the domain and its configuration even when an
                // assertion fails.
                AppDomain.Unload(domain);
            }
        }
    }
}
