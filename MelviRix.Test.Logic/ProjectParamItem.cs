/*
 * Holds one named project parameter with its value, order and visibility, raising PropertyChanged
 * on each assignment so bound views refresh.
 */
using System.ComponentModel;

namespace MelviRix.Test.Logic {
    public class ProjectParamItem : INotifyPropertyChanged {
        private string paramName;
        private string paramValue;
        private int paramOrder;
        private bool paramVisible;

        public string ParamName {
            get {
                return paramName;
            }
            set {
                paramName = value;
                // Raised on every set, even if the value is the same. The name passed must match
                // the property for bindings to work.
                OnPropertyChanged("ParamName");
            }
        }
        public string ParamValue {
            get {
                return paramValue;
            }
            set {
                paramValue = value;
                OnPropertyChanged("ParamValue");
            }
        }
        public int ParamOrder {
            get {
                return paramOrder;
            }
            set {
                paramOrder = value;
                OnPropertyChanged("ParamOrder");
            }
        }
        public bool ParamVisible {
            get {
                return paramVisible;
            }
            set {
                paramVisible = value;
                OnPropertyChanged("ParamVisible");
            }
        }

        #region INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion //INotifyPropertyChanged interface


        /// <summary>
        /// Fields are set directly, so no change events fire during construction. A new item is
        /// visible, ordered 0, named "name" and has an empty value.
        /// </summary>
        public ProjectParamItem() {
            paramName = "name";
            paramValue = "";
            paramOrder = 0;
            paramVisible = true;
        }
    }
}
