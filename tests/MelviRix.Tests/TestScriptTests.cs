/*
 * Exercises the script runtime and its analysis helpers. Test source is compiled at run time and
 * driven through Initialize, repeated Execute, CalcMetrics and Finish against a simulated sine
 * device. The ref customParam carries the collected samples from Execute to CalcMetrics, and
 * Finish swaps them for a JSON summary. SineDevice hands out successive 1000-sample blocks that
 * continue one waveform. The Calculator and PQAnalyzer tests fix the expected NaN handling, bounds
 * clamping, peak detection, and frequency, power and harmonic results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelviRix.Test.Script;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// A device a script host hands to its script: each UpdateChData reads the next 0.1 s of a
    /// 50 Hz voltage channel "U" sampled at 10 kHz.
    /// </summary>
    public class SineDevice : IVirtualDevice
    {
        /// <summary>
        /// Index of the next sample to generate; it advances 1000 per UpdateChData, so successive
        /// blocks continue the phase instead of restarting.
        /// </summary>
        private int _sample;
        /// <summary>
        /// Peak value of the generated sine; a public field so a test can set it in an object
        /// initializer.
        /// </summary>
        public double Amplitude = 311;
        /// <summary>
        /// 0.1 ms per sample is 10 kHz, so one 50 Hz period spans 200 samples and a 1000-sample
        /// block holds five periods.
        /// </summary>
        public double Interval { get { return 0.0001; } }
        public int CursorAIndex { get { return 0; } }
        public int CursorBIndex { get { return 0; } }
        public List<string> MeasChList { get; } = new List<string> { "U" };
        public List<string> CtrlChList { get; } = new List<string>();
        public List<string> CtrlOutChList { get; } = new List<string>();
        public List<string> CtrlInChList { get; } = new List<string>();
        public Dictionary<string, List<double>> MeasChDatas { get; } = new Dictionary<string, List<double>>();
        public Dictionary<string, List<double>> CtrlChDatas { get; } = new Dictionary<string, List<double>>();
        public DeviceOutputStatus OutputStatus { get { return DeviceOutputStatus.None; } }

        public bool UpdateChData()
        {
            // Replaces the "U" list with samples n = _sample to _sample+999 of
            // Amplitude·sin(2π·50·n·Interval + 0.3); with Amplitude 311, n = 0 gives 311·sin 0.3 ≈
            // 91.9, so a block never starts at a zero crossing.
            MeasChDatas["U"] = Enumerable.Range(_sample, 1000).Select(n => Amplitude * Math.Sin(2 * Math.PI * 50 * n * Interval + 0.3)).ToList();
            _sample += 1000;
            return true;
        }

        /// <summary>
        /// Output, trigger and command members do nothing and report false; the device only
        /// supplies measurement data.
        /// </summary>
        public bool OutputCh(string chName, double value) { return false; }
        public bool OutputChAsync(string chName, double value, string finishChName, string resultChName, OutputChecker finishChecker, OutputChecker resultChecker) { return false; }
        public bool OutputCh(int chIndex, double value) { return false; }
        public bool IsDeviceBusy() { return false; }
        /// <summary>
        /// Reads through the dictionary indexer, so asking before the first UpdateChData, or for a
        /// channel other than "U", throws KeyNotFoundException.
        /// </summary>
        public double GetMeasChInstValue(string chName) { return Calculator.CalcInstant(MeasChDatas[chName]); }
        public double GetCtrlChInstValue(string chName) { return double.NaN; }
        public bool Trigger(int triggerNo) { return false; }
        public bool ExecuteOnDevice(string devName, string command, out string recvMessage) { recvMessage = ""; return false; }
    }

    public class RunScriptToolTests
    {
        /// <summary>
        /// Doubled quotes in this verbatim string become single quotes in the compiled source. Each
        /// Execute appends one block and bumps stepIndex until elapseTime reaches Duration, and
        /// CalcMetrics adds max and frequency plus one OK/NG level.
        /// </summary>
        private const string Script = @"
using System.Collections.Generic;
using MelviRix.Test.Script;
using Newtonsoft.Json;

public class VoltageTest : ITestScript
{
    public void Initialize(IVirtualDevice device, Dictionary<string, double> testParams, ref object customParam)
    {
        customParam = new List<double>();
    }

    public bool Execute(double elapseTime, IVirtualDevice device, Dictionary<string, double> testParams, ref object customParam,
        ref int stepIndex, ref List<int> metricIndexes, ref Message message, ref bool finished)
    {
        device.UpdateChData();
        ((List<double>)customParam).AddRange(device.MeasChDatas[""U""]);
        stepIndex++;
        finished = elapseTime >= testParams.GetValue(""Duration"");
        return true;
    }

    public void CalcMetrics(IVirtualDevice device, IVirtualDevice subDevice, Dictionary<string, double> testParams, ref object customParam,
        List<double> metrics, List<string> levels, List<int> metricIndexes)
    {
        List<double> u = (List<double>)customParam;
        double freq;
        PQAnalyzer.CalcFrequency(u, device.Interval, out freq);
        metrics.Add(Calculator.CalcMax(u));
        metrics.Add(freq);
        levels.Add(Calculator.IsValueCloseTo(freq, testParams[""Freq""], 0.01) ? ""OK"" : ""NG"");
    }

    public void Finish(IVirtualDevice device, Dictionary<string, double> testParams, ref object customParam)
    {
        customParam = JsonConvert.SerializeObject(new { samples = ((List<double>)customParam).Count });
    }
}";

        [Fact]
        public void CompiledScriptRunsItsLifeCycleOnTheDevicesDataAndGivesMetrics()
        {
            // Compilation yields an assembly, from which the test class is turned into an
            // ITestScript instance.
            Assembly asm = RunScriptTool.CompileCode(Script);
            ITestScript script = RunScriptTool.MakeTestScriptInterface(asm);
            var device = new SineDevice();
            var testParams = new Dictionary<string, double> { { "Duration", 0.5 }, { "Freq", 50 } };

            object custom = null;
            int step = 0;
            bool finished = false;
            var metricIndexes = new List<int>();
            var message = new MelviRix.Test.Script.Message();
            script.Initialize(device, testParams, ref custom);
            // Elapsed time steps 0.1, 0.2 … 0.5; at the fifth call it reaches Duration 0.5 and
            // finished stops the loop, while the step < 100 guard ends it if the script never
            // finishes.
            for (double elapsed = 0.1; !finished && step < 100; elapsed += 0.1)
            {
                script.Execute(elapsed, device, testParams, ref custom, ref step, ref metricIndexes, ref message, ref finished);
            }
            var metrics = new List<double>();
            var levels = new List<string>();
            script.CalcMetrics(device, null, testParams, ref custom, metrics, levels, metricIndexes);
            script.Finish(device, testParams, ref custom);

            // Five steps of 1000 samples give the 5000 samples in Finish's JSON.
            Assert.Equal(5, step);
            // With an int third argument the values are compared after rounding to that many
            // decimals: 0 for the peak, 2 for the frequency.
            Assert.Equal(311, metrics[0], 0);
            Assert.Equal(50, metrics[1], 2);
            Assert.Equal(new[] { "OK" }, levels);
            Assert.Equal("{\"samples\":5000}", custom);
        }

        [Fact]
        public void ScriptWithoutAUsableTestClassGivesNoInterface()
        {
            // The inserted constructor takes an int, leaving VoltageTest without a parameterless
            // constructor, and the second source adds a class that is not a test script; the code
            // still compiles but yields no interface.
            Assembly asm = RunScriptTool.CompileCode(Script.Replace("public class VoltageTest : ITestScript\n{", "public class VoltageTest : ITestScript\n{\n    public VoltageTest(int n) { }"),
                "public class Other { }");
            Assert.NotNull(asm);
            Assert.Null(RunScriptTool.MakeTestScriptInterface(asm));
        }
    }

    public class CalculatorTests
    {
        /// <summary>
        /// The values 1 to 10, so each value is its index plus one.
        /// </summary>
        private static readonly List<double> Ten = Enumerable.Range(1, 10).Select(n => (double)n).ToList();

        [Fact]
        public void EmptyInputAndNaNGiveNaNOrNothing()
        {
            var empty = new List<double>();
            // Empty input yields an empty extract and NaN aggregates; the params overloads skip
            // NaN, so the average of 1, NaN, 3 is 2.
            Assert.Empty(Calculator.ExtractDataList(empty, 0, 3));
            Assert.True(double.IsNaN(Calculator.CalcMax(empty)));
            Assert.True(double.IsNaN(Calculator.CalcMin(empty, 0, 3)));
            Assert.True(double.IsNaN(Calculator.CalcAverage(empty)));
            Assert.True(double.IsNaN(Calculator.CalcInstant(empty)));
            Assert.True(double.IsNaN(Calculator.CalcMax(double.NaN, double.NaN)));
            Assert.True(double.IsNaN(Calculator.CalcMin()));
            Assert.Equal(3, Calculator.CalcMax(1, double.NaN, 3));
            Assert.Equal(1, Calculator.CalcMin(1, double.NaN, 3));
            Assert.Equal(2, Calculator.CalcAverage(1, double.NaN, 3));
        }

        [Fact]
        public void BoundsAreInclusiveAndClampedAndTheNewestSamplesCount()
        {
            // Both bounds are inclusive indexes: 2..5 gives 3..6, an end of 100 clamps to index 9,
            // and -1, -1 selects the whole list.
            Assert.Equal(new double[] { 3, 4, 5, 6 }, Calculator.ExtractDataList(Ten, 2, 5));
            Assert.Equal(new double[] { 9, 10 }, Calculator.ExtractDataList(Ten, 8, 100));
            Assert.Equal(Ten, Calculator.ExtractDataList(Ten, -1, -1));
            Assert.Equal(10, Calculator.CalcMax(Ten, 5, 50));
            Assert.Equal(1, Calculator.CalcMin(Ten, -1, 3));
            // A single count takes the newest samples: the last three are 8, 9, 10, averaging 9
            // with minimum 8; a count of 20 exceeds the list and uses all ten, averaging 5.5.
            Assert.Equal(9, Calculator.CalcAverage(Ten, 3));
            Assert.Equal(8, Calculator.CalcMin(Ten, 3));
            Assert.Equal(5.5, Calculator.CalcAverage(Ten, 20));
            Assert.Equal(10, Calculator.CalcInstant(Ten));
            // The range check includes its lower bound.
            Assert.True(Calculator.IsValueInRange(5, 5, 6));
            // The tolerance is relative: 1 % of 220 is 2.2, so 222.2 passes and 222.3 fails.
            Assert.True(Calculator.IsValueCloseTo(222.2, 220, 0.01));
            Assert.False(Calculator.IsValueCloseTo(222.3, 220, 0.01));
        }

        [Fact]
        public void PeriodPeaksAreOnePairForEachFullPeriod()
        {
            var device = new SineDevice { Amplitude = 5 };
            device.UpdateChData();
            List<double> data = device.MeasChDatas["U"];
            List<double> upper, lower;
            List<int> upperIndex, lowerIndex;

            Calculator.CalcPeriodPeak(data, device.Interval, out upper, out upperIndex, out lower, out lowerIndex);

            // 1000 samples hold 5 periods of 200 samples: 10 crossings give 4 whole windows.
            Assert.Equal(4, upper.Count);
            Assert.All(upper, v => Assert.Equal(5, v, 0.01));
            Assert.All(lower, v => Assert.Equal(-5, v, 0.01));
            // An upper and its paired lower peak lie half a period apart: 100 of the 200 samples,
            // within one sample.
            Assert.All(upperIndex.Zip(lowerIndex, (u, l) => Math.Abs(u - l)), d => Assert.Equal(100, d, 1.0));
            Assert.All(upperIndex, i => Assert.Equal(5, data[i], 0.01));

            // The first 100 samples are half a period, too short for any whole window, so no peaks
            // come back.
            Calculator.CalcPeriodPeak(data.Take(100).ToList(), device.Interval, out upper, out upperIndex, out lower, out lowerIndex);
            Assert.Empty(upper);
        }
    }

    public class PQAnalyzerTests
    {
        // 10 cycles of 50 Hz at 10 kHz: 325 V peak with a 10 % third harmonic, and a 10 A rms
        // current lagging 30 degrees, as an inductive load draws it.
        private const double Tolerance = 0.001;

        [Fact]
        public void SyntheticSignalGivesItsFrequencyPowersAndHarmonics()
        {
            double interval = 0.0001;
            // 2000 samples at 10 kHz are ten 50 Hz cycles, with the same 0.3 rad phase offset as
            // SineDevice.
            var t = Enumerable.Range(0, 2000).Select(n => 2 * Math.PI * 50 * n * interval + 0.3).ToList();
            List<double> u = t.Select(x => 325 * Math.Sin(x) + 32.5 * Math.Sin(3 * x)).ToList();
            List<double> i = t.Select(x => 10 * Math.Sqrt(2) * Math.Sin(x - Math.PI / 6)).ToList();

            double freq, s, p, q, urms, irms;
            Assert.True(PQAnalyzer.CalcFrequency(u, interval, out freq));
            Assert.Equal(50, freq, 50 * Tolerance);

            Assert.True(PQAnalyzer.CalcPower(u, i, out s, out p, out q, out urms, out irms));
            // Orthogonal sinusoids add in rms: sqrt((325² + 32.5²)/2) ≈ 231.0 V, while P comes
            // from the fundamental only: 229.8 V · 10 A · cos 30° ≈ 1990 W.
            double uExpected = Math.Sqrt((325 * 325 + 32.5 * 32.5) / 2);
            double pExpected = 325 / Math.Sqrt(2) * 10 * Math.Cos(Math.PI / 6);
            Assert.Equal(uExpected, urms, uExpected * Tolerance);
            Assert.Equal(10, irms, 10 * Tolerance);
            Assert.Equal(pExpected, p, pExpected * Tolerance);
            Assert.Equal(uExpected * 10, s, uExpected * 10 * Tolerance);
            // Q is taken as sqrt(S² − P²): about sqrt(2309.6² − 1990.2²) ≈ 1172, above the
            // fundamental's 1149 because the third harmonic adds to S without adding to P.
            double qExpected = Math.Sqrt(uExpected * 10 * uExpected * 10 - pExpected * pExpected);
            Assert.Equal(qExpected, q, qExpected * Tolerance);

            List<double> harmonics;
            // Harmonic index k holds order k+1 as a peak value, so index 0 is 325 and index 2 is
            // 32.5, checked to 0.325 absolute.
            Assert.True(PQAnalyzer.CalcHarmonic(u, interval, 5, out harmonics));
            Assert.Equal(5, harmonics.Count);
            var expected = new[] { 325, 0, 32.5, 0, 0 };
            for (int k = 0; k < 5; k++)
            {
                Assert.Equal(expected[k], harmonics[k], 325 * Tolerance);
            }
        }

        [Fact]
        public void SignalsItCannotAnalyseReturnFalse()
        {
            // A constant signal has no crossings, so frequency and harmonics fail; CalcHarmonic
            // still sets an empty list, and power fails on inputs of 500 and 10 samples.
            List<double> flat = Enumerable.Repeat(1.0, 500).ToList();
            double freq, s, p, q, urms, irms;
            List<double> harmonics;
            Assert.False(PQAnalyzer.CalcFrequency(flat, 0.0001, out freq));
            Assert.False(PQAnalyzer.CalcHarmonic(flat, 0.0001, 3, out harmonics));
            Assert.Empty(harmonics);
            Assert.False(PQAnalyzer.CalcPower(flat, flat.Take(10).ToList(), out s, out p, out q, out urms, out irms));
        }
    }
}
