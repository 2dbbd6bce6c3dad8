/*
 * Bindable text holder for a formula item, with display text and a tooltip. It raises
 * PropertyChanged so that a bound view refreshes when the tooltip text or its visibility changes.
 */
using System.ComponentModel;

namespace Beldevo.Year_2020_Rep.FormulaService.FormulaModel
{
    public class FormulaText : System.ComponentModel.INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        /// <summary>
        /// The tooltip is shown by default until this is set to false.
        /// </summary>
        private bool _TooltipTextShow = true;
        public bool TooltipTextShow
        {
            get
            {
                return _TooltipTextShow;
            }
            set
            {
                _TooltipTextShow = value;
                Notify("TooltipTextShow");
            }
        }

        /// <summary>
        /// ShowText and FormulaItemText are plain auto-properties that raise no notification, so a
        /// change made after binding is not pushed to the view.
        /// </summary>
        public string ShowText { get; set; }
        public string FormulaItemText { get; set; }

        private string _TooltipText;
        public string TooltipText
        {
            get { return _TooltipText; }
            set
            {
                _TooltipText = value;
                Notify("TooltipText");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void Notify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
