/*
 * Watches the four low bits of a test channel's status word and posts an instant message whenever
 * one of them switches on or off. UpdateData compares each new word with the last one, calls
 * GenerateAlarmMessage for each changed bit, then stores the new word.
 */
using System;

using MelviRix.Data.Core;
using MelviRix.Server.Base;
using MelviRix.Message;
using MelviRix.Test.Base;

namespace MelviRix.Server.Test
{
    public class ChannelAlarmStatus
    {
        private long testID;
        private string testName;
        private TestChannelSetting setting;

        /// <summary>
        /// Starts at 0, so any bit set in the first update counts as switching on.
        /// </summary>
        private UInt16 preStatus;

        public ChannelAlarmStatus(long testID, string testName, TestChannelSetting setting)
        {
            this.testID = testID;
            this.testName = testName;
            this.setting = setting;

            this.preStatus = 0;
        }

        public void UpdateData(UInt16 status)
        {
            for (int level = 0; level < 4; level++)
            {
                // Bit n is level n, shown as L(n+1); for example, level 2 uses mask 4 and is
                // labelled "L3". Higher bits are ignored.
                UInt16 mask = (UInt16)(1 << level);

                if ((preStatus & mask) > 0 && (status & mask) == 0)
                {
                    GenerateAlarmMessage(level, false);
                }

                if ((preStatus & mask) == 0 && (status & mask) > 0)
                {
                    GenerateAlarmMessage(level, true);
                }
            }

            // Saved only after all four comparisons, so each bit is judged against the same
            // previous word.
            preStatus = status;
        }

        private void GenerateAlarmMessage(int level, bool alarmOn)
        {
            ChannelInfo channel;
            // The alarm type comes from the terminal's channel when a terminal is set, else from
            // the setting's own channel.
            if (setting.Terminal != null)
            {
                channel = setting.Terminal.Channel.Channel;
            }
            else
            {
                channel = setting.Channel.Channel;
            }

            short type = channel.alarmTypes[level];

            if (alarmOn)
            {
                MessageManager.Manager.AppendMessage(testID, InstantMessageCode.IMTestAlarmOn, testName, setting.Name, GetLevelString(level), GetAlarmType(type));
            }
            else
            {
                MessageManager.Manager.AppendMessage(testID, InstantMessageCode.IMTestAlarmOff, testName, setting.Name, GetLevelString(level), GetAlarmType(type));
            }
        }

        private static string GetAlarmType(int type)
        {
            return AlarmHelper.GetAlarmTypeLable((AlarmType)type);
        }

        private static string GetLevelString(int level)
        {
            return String.Format("L{0}", level + 1);
        }
    }
}
