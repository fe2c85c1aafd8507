using System.Collections.Generic;
using System.Linq;

namespace MelviRix.Test.Panel.Common
{
    /// <summary>
    /// An item of a combo box: the text shown (Name) and the number it stands for (Value).
    /// </summary>
    public class ComboBoxDataItem
    {
        public string Name { get; private set; }

        public int Value { get; private set; }

        public ComboBoxDataItem(string name, int value)
        {
            this.Name = name;
            this.Value = value;
        }

        /// <summary>
        /// Modbus read intervals in ms.
        /// </summary>
        public static List<ComboBoxDataItem> MakeIntervals()
        {
            return new[] { 100, 200, 500, 1000, 2000, 5000, 10000 }.Select(i => new ComboBoxDataItem(i + "ms", i)).ToList();
        }

        /// <summary>
        /// DAQWORX system numbers 0 to 15 after "None" (-1).
        /// </summary>
        public static List<ComboBoxDataItem> MakeSystemNos()
        {
            var items = new List<ComboBoxDataItem>() { new ComboBoxDataItem("None", -1) };
            items.AddRange(Enumerable.Range(0, 16).Select(i => new ComboBoxDataItem(i.ToString(), i)));
            return items;
        }

        /// <summary>
        /// GPIB addresses 1 to 30.
        /// </summary>
        public static List<ComboBoxDataItem> MakeGPIBAddress()
        {
            return Enumerable.Range(1, 30).Select(i => new ComboBoxDataItem(i.ToString(), i)).ToList();
        }
    }
}
