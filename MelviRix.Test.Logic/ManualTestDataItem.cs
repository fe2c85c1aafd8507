/*
 * Holds one manual test row as four strings (description, required value, measured value and
 * result) and notifies listeners on every change.
 */
using System.ComponentModel;


namespace MelviRix.Test.Logic {
    public class ManualTestDataItem : INotifyPropertyChanged {
        private string testDescription;
        private string testStandardValue;
        private string testMeasuredValue;
        private string testResult;

        public string TestDescription {
            get {
                return testDescription;
            }
            set {
                testDescription = value;
                // The event is raised on every assignment, even when the value is unchanged. The
                // literal must match the property name for bindings to pick it up.
                OnPropertyChanged("TestDescription");
            }
        }

        public string TestStandardValue {
            get {
                return testStandardValue;
            }
            set {
                testStandardValue = value;
                OnPropertyChanged("TestStandardValue");
            }
        }

        public string TestMeasuredValue {
            get {
                return testMeasuredValue;
            }
            set {
                testMeasuredValue = value;
                OnPropertyChanged("TestMeasuredValue");
            }
        }

        public string TestResult {
            get {
                return testResult;
            }
            set {
                testResult = value;
                OnPropertyChanged("TestResult");
            }
        }

        #region INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with this item as sender. With no handlers attached, the call is
        /// skipped.
        /// </summary>
        protected void OnPropertyChanged(string name) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion // INotifyPropertyChanged interface
    }
}
