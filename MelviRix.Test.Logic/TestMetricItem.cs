/*
 * Holds one metric of a trend-statistic test for data binding: its name, comment, unit, decimal
 * places, formula parameter names, measured value, judging formula and result, level and an
 * enabled flag. Each property setter stores the value and raises PropertyChanged with the
 * property's name, even when the value is unchanged. TestCheckCondition is the only property that
 * raises no notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MelviRix.Test.Logic
{
    public class TestMetricItem :  INotifyPropertyChanged
    {
        /// <summary>
        /// 项目名称
        /// </summary>
        private string name;

        /// <summary>
        /// 备注
        /// </summary>
        private string comment;

        /// <summary>
        /// 单位
        /// </summary>
        private string unit;

        /// <summary>
        /// 小数点后几位
        /// </summary>
        private Int16 deciPos;

        /// <summary>
        /// 公式参数名字列表
        /// </summary>
        private List<String> formulaParamNames;

        /// <summary>
        /// 测定值
        /// </summary>
        private string measureValue;

        /// <summary>
        /// 判定公式
        /// </summary>
        private string testFormula;

        /// <summary>
        /// 判定公式的结果
        /// </summary>
        private string testResult;

        /// <summary>
        /// 判定级别(A/B/C)
        /// </summary>
        private string testLevel;

        /// <summary>
        /// 指标是否有效
        /// </summary>
        private bool isEnabled;

        /// <summary>
        /// 判定公式类
        /// </summary>
        public IFormula TestCheckCondition { get; set; }

        /// <summary>
        /// The defaults give MeasureValue "1" and TestFormula "&gt;"; the JSON constructor of
        /// TrendStatisticTestSetting overwrites both, with "" and with the formula's expression or
        /// "".
        /// </summary>
        public TestMetricItem()
        {
            this.name = "name";                     // 作成时设定
            this.comment = "";
            this.unit = "";
            this.deciPos = 0;
            this.formulaParamNames = new List<String>();
            this.measureValue = "1";
            this.testFormula = ">";
            this.testResult = "";
            this.testLevel = "";
            this.isEnabled = true;
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Comment
        {
            get
            {
                return this.comment;
            }
            set
            {
                this.comment = value;
                OnPropertyChanged("Comment");
            }
        }

        public string Unit
        {
            get
            {
                return this.unit;
            }
            set
            {
                this.unit = value;
                OnPropertyChanged("Unit");
            }
        }

        /// <summary>
        /// Used as the number of decimal places when MeasureValue is formatted for the report.
        /// </summary>
        public Int16 DeciPos
        {
            get
            {
                return this.deciPos;
            }
            set
            {
                this.deciPos = value;
                OnPropertyChanged("DeciPos");
            }
        }

        /// <summary>
        /// Notification fires only when the list object is replaced; adding items to or removing
        /// them from the current list raises nothing.
        /// </summary>
        public List<String> FormulaParamNames
        {
            get
            {
                return this.formulaParamNames;
            }
            set 
            {
                this.formulaParamNames = value;
                OnPropertyChanged("FormulaParamNames");
            }
        }

        public string MeasureValue
        {
            get
            {
                return this.measureValue;
            }
            set
            {
                this.measureValue = value;
                OnPropertyChanged("MeasureValue");
            }
        }

        /// <summary>
        /// In the report, an item with a non-empty TestFormula and an empty TestResult makes the
        /// conclusion 不合格.
        /// </summary>
        public string TestFormula
        {
            get
            {
                return this.testFormula;
            }
            set
            {
                this.testFormula = value;
                OnPropertyChanged("TestFormula");
            }
        }

        /// <summary>
        /// A result starting with 不 also makes the report conclusion 不合格.
        /// </summary>
        public string TestResult
        {
            get
            {
                return this.testResult;
            }
            set
            {
                this.testResult = value;
                OnPropertyChanged("TestResult");
            }
        }

        public string TestLevel
        {
            get
            {
                return this.testLevel;
            }
            set
            {
                this.testLevel = value;
                OnPropertyChanged("TestLevel");
            }
        }

        /// <summary>
        /// ResetStatusInfo sets this back to true, and the report lists disabled items as well.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }
            set
            {
                this.isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name passed must match the property name exactly, or bound views will not refresh.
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
