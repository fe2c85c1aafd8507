/*
 * Holds the parameters of one condition and turns them into a compact binary form and back.
 * StoreData writes a version number, the ID and the type, then only the fields that type uses.
 * RestoreData reads the same fields in the same order, so the two methods must change together.
 */
using System;
using System.IO;

namespace MelviRix.Test.Condition
{
    public enum ConditionType
    {
        Manual,
        TimeSpecified,
        TempUpWithTime,
        TempUpWithoutTime
    }

    public class ConditionSetting
    {
        public long ID { get; set; }

        public ConditionType Type { get; set; }

        public string Parameter { get; set; }

        public string Name { get; set; }

        public string ReferCriterion { get; set; }

        public string Description { get; set; }
        //for TimeSpecified
        public TimeSpan RunTime { get; set; }
        //for TemperatureUp
        public int SampleDataNum { get; set; }

        /// <summary>
        /// Seconds between samples; it is divided by the provider's per-record seconds to get a
        /// data-number step.
        /// </summary>
        public int SampleDataInterval { get; set; }
        //for TempUpWithoutTime
        public int SampleTimePercent { get; set; }

        public bool WithoutTempUp { get; set; }

        public bool WithoutObviousChange { get; set; }

        public bool HasValueDiff { get; set; }

        public double ValueLimit { get; set; }

        public bool OnlyNotified { get; set; }

        /// <summary>
        /// Defaults: a 4-hour RunTime, 3 samples spaced 900 seconds apart, 20 percent spacing, and
        /// only the no-rise check enabled, with a limit of 1.0.
        /// </summary>
        public ConditionSetting()
        {
            ID = -1;
            Type = ConditionType.Manual;
            Name = "";
            ReferCriterion = "";
            Description = "";
            RunTime = new TimeSpan(0, 4, 0, 0);
            SampleDataNum = 3;
            SampleDataInterval = 900;
            SampleTimePercent = 20;
            WithoutTempUp = true;
            WithoutObviousChange = false;
            HasValueDiff = false;
            ValueLimit = 1.0;
            OnlyNotified = false;
        }

        /// <summary>
        /// Layout: Int32 version 0, Int64 ID, Int32 type. Non-Manual types add Days, Hours and
        /// Minutes as Int32 plus a one-byte bool. The two temperature types then add three Int32,
        /// three bools and a double. RunTime seconds and the text fields are not stored.
        /// </summary>
        public byte[] StoreData()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(0); //version
            writer.Write(ID);
            writer.Write((Int32)Type);
            if (Type != ConditionType.Manual) {
                writer.Write(RunTime.Days);
                writer.Write(RunTime.Hours);
                writer.Write(RunTime.Minutes);
                writer.Write(OnlyNotified);
            }
            if (Type == ConditionType.TempUpWithTime || Type == ConditionType.TempUpWithoutTime) {
                writer.Write(SampleDataNum);
                writer.Write(SampleDataInterval);
                writer.Write(SampleTimePercent);
                writer.Write(WithoutTempUp);
                writer.Write(WithoutObviousChange);
                writer.Write(HasValueDiff);
                writer.Write(ValueLimit);
            }
            writer.Close();
            stream.Close();
            // ToArray still works after a MemoryStream is closed.
            return stream.ToArray();
        }

        public void RestoreData(byte[] data)
        {
            var stream = new MemoryStream(data);
            var reader = new BinaryReader(stream);
            Int32 version = reader.ReadInt32();
            // An unknown version reads nothing further and leaves every field as it was.
            if (version == 0) {
                this.ID = reader.ReadInt64();
                this.Type = (ConditionType)reader.ReadInt32();
                if (this.Type != ConditionType.Manual) {
                    Int32 days = reader.ReadInt32();
                    Int32 hours = reader.ReadInt32();
                    Int32 minutes = reader.ReadInt32();
                    // Example: a stored 1 day, 2 hours and 30 minutes rebuild a RunTime of
                    // 1.02:30:00.
                    this.RunTime = new TimeSpan(days, hours, minutes, 0);
                    this.OnlyNotified = reader.ReadBoolean();
                }
                if (this.Type == ConditionType.TempUpWithTime || this.Type == ConditionType.TempUpWithoutTime) {
                    this.SampleDataNum = reader.ReadInt32();
                    this.SampleDataInterval = reader.ReadInt32();
                    this.SampleTimePercent = reader.ReadInt32();
                    this.WithoutTempUp = reader.ReadBoolean();
                    this.WithoutObviousChange = reader.ReadBoolean();
                    this.HasValueDiff = reader.ReadBoolean();
                    this.ValueLimit = reader.ReadDouble();
                }
            }
            reader.Close();
            stream.Close();
        }
    }
}
