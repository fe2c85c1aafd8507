using System;
using System.Collections.Generic;
using MelviRix.Data.Core;
using MelviRix.Log;
using Newtonsoft.Json.Linq;

namespace MelviRix.Math
{
    /// <summary>
    /// The math channels of a test (TestSetting.Ext01), a JSON array with one object per channel:
    /// [{"tagNo":"M1", "tagComment":"", "unit":"V", "decimalPoint":2, "min":0, "max":100,
    ///   "expression":"[0] + [1]"}]
    /// The expression is a System.Data column expression; [n] is the value of tag n (the measured
    /// channels from 0, then the math channels).
    /// </summary>
    public class MathConfig
    {
        public List<TagConfig> TagList = new List<TagConfig>();

        public bool LoadMathSetting(string setting)
        {
            try
            {
                List<TagConfig> list = new List<TagConfig>();
                foreach (JToken token in JArray.Parse(setting))
                {
                    TagConfig tag = new TagConfig();
                    ChannelInfo ch = tag.tagInfo.channelInfo;
                    tag.expression = (string)token["expression"];
                    ch.tagNo = (string)token["tagNo"] ?? "";
                    ch.tagComment = (string)token["tagComment"] ?? "";
                    ch.unit = (string)token["unit"] ?? "";
                    ch.decimalPoint = (int?)token["decimalPoint"] ?? 0;
                    ch.min = (double?)token["min"] ?? 0;
                    ch.max = (double?)token["max"] ?? 100;
                    if (String.IsNullOrEmpty(tag.expression))
                    {
                        return false;
                    }
                    list.Add(tag);
                }
                TagList = list;
                return true;
            }
            catch (Exception e)
            {
                LogWriter.Instance.WriteToLog(e);
                return false;
            }
        }
    }

    /// <summary>
    /// One math channel: its tag (index and number are given by the test) and its expression.
    /// </summary>
    public class TagConfig
    {
        public TagInfo tagInfo = new TagInfo();
        public string expression = "";

        public TagConfig()
        {
            // math values are recorded as doubles
            tagInfo.channelInfo.type = MathCalculation.DoubleType;
        }
    }
}
