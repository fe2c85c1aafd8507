/*
 * Holds one named test parameter with its value and unit, all as text, and notifies bound views
 * through PropertyChanged whenever a property is set.
 */
using System.ComponentModel;

namespace MelviRix.Test.Logic
{
    public class TestParamItem : INotifyPropertyChanged
    {
        /// <summary>
        /// 参数名字
        /// </summary>
        private string paramName;

        /// <summary>
        /// 参数值
        /// </summary>
        private string paramValue;

        /// <summary>
        /// 单位
        /// </summary>
        private string paramUnit;

        public string ParamName
        {
            get
            {
                return this.paramName;
            }
            set
            {
                this.paramName = value;
                OnPropertyChanged("ParamName");
            }
        }

        public string ParamValue
        {
            get
            {
                return this.paramValue;
            }
            set
            {
                this.paramValue = value;
                OnPropertyChanged("ParamValue");
            }
        }

        public string ParamUnit
        {
            get
            {
                return this.paramUnit;
            }
            set
            {
                this.paramUnit = value;
                OnPropertyChanged("ParamUnit");
            }
        }

        /// <summary>
        /// Name defaults to "name", and value and unit to empty strings; the JSON constructor of
        /// TrendStatisticTestSetting sets all three from 名字, 值 and 单位.
        /// </summary>
        public TestParamItem()
        {
            this.paramName = "name";
            this.paramValue = "";
            this.paramUnit = "";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on every set, even when the value is unchanged; the name must match the property
        /// name.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
