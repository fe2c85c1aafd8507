/*
 * Fills the panel's two version labels from AppHelper; InitializeComponent must run first so that
 * the named labels exist.
 */
using System.Windows.Controls;

namespace MelviRix.iSMARTDAC
{
    public partial class AboutPanel : UserControl
    {
        public AboutPanel()
        {
            InitializeComponent();
            this.lbVersion.Content = AppHelper.GetVersionString();
            this.lbVersion01.Content = AppHelper.GetVersion01String();
        }
    }
}
