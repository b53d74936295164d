/*
 * Extends the base data grid with a "more records" area. That area is a panel shown or hidden by
 * ShowMoreRecords, a button whose clicks are forwarded as MoreRecordsButtonClick, and a jump
 * letter bar. The button and the bar follow the grid's IsEnabled. OnApplyTemplate reads these
 * parts and then reapplies ShowMoreRecords, so a value set before the template loaded still takes
 * effect.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TelriNia.Dynamix.CRM.UserControls;

namespace TelriNia.Xrm.PowerPack.Create_Survey_Question.UserControls
{
    public class PODataGrid : TelriNia.Dynamix.CRM.UserControls.PODataGrid
    {
        #region Default Dependency Properties (Overrides)

        /// <summary>
        /// MoreRecordsText and RecordCountText default to empty strings and have no change
        /// callback; this class only stores them.
        /// </summary>
        public static readonly DependencyProperty MoreRecordsTextProperty =
            DependencyProperty.Register("MoreRecordsText", typeof(string), typeof(PODataGrid),
            new PropertyMetadata(""));

        public static readonly DependencyProperty RecordCountTextProperty =
            DependencyProperty.Register("RecordCountText", typeof(string), typeof(PODataGrid),
            new PropertyMetadata(""));

        /// <summary>
        /// Defaults to false, so the panel is collapsed once the template is applied unless the
        /// property is set.
        /// </summary>
        public static readonly DependencyProperty ShowMoreRecordsProperty =
            DependencyProperty.Register("ShowMoreRecords", typeof(bool), typeof(PODataGrid),
            new PropertyMetadata(false, OnShowMoreRecordsChanged));

        #endregion

        #region Private Properties

        private Button _moreRecordsButton;
        private JumpLetterBar _jumpBar;
        private StackPanel _moreRecordsStackPanel;

        #endregion

        public event EventHandler MoreRecordsButtonClick;

        public PODataGrid()
        {
        }

        #region Public Properties
        public string MoreRecordsText
        {
            get { return (string)GetValue(MoreRecordsTextProperty); }
            set { SetValue(MoreRecordsTextProperty, value); }
        }
        public string RecordCountText
        {
            get { return (string)GetValue(RecordCountTextProperty); }
            set { SetValue(RecordCountTextProperty, value); }
        }
        public bool ShowMoreRecords
        {
            get { return (bool)GetValue(ShowMoreRecordsProperty); }
            set { SetValue(ShowMoreRecordsProperty, value); }
        }
        #endregion

        #region Function Definitions
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (GetTemplateChild("PART_MoreRecords") != null)
            {
                this._moreRecordsStackPanel = GetTemplateChild("PART_MoreRecords") as StackPanel;
            }

            if (GetTemplateChild("PART_MoreRecordsButton") != null)
            {
                this._moreRecordsButton = GetTemplateChild("PART_MoreRecordsButton") as Button;
                this._moreRecordsButton.Click += new RoutedEventHandler(moreRecordsButton_Click);
            }

            if (GetTemplateChild("PART_jumpBar") != null)
            {
                this._jumpBar = GetTemplateChild("PART_jumpBar") as JumpLetterBar;
            }

            // The handler sets IsEnabled on both the button and the jump bar without null checks,
            // so both parts are needed once the grid is enabled or disabled.
            this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(PODataGrid_IsEnabledChanged);
            // The change callback may have run before the panel was found, when
            // ShowHideMoreRecords had nothing to act on, so the current value is applied here.
            this.ShowHideMoreRecords(this.ShowMoreRecords);
        }

        private void moreRecordsButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.MoreRecordsButtonClick != null)
            {
                // Forwards the button as sender, not the grid.
                MoreRecordsButtonClick(sender, e);
            }
        }

        private void PODataGrid_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool enable = (bool)e.NewValue;
            this._moreRecordsButton.IsEnabled = enable;
            this._jumpBar.IsEnabled = enable;
        }

        /// <summary>
        /// Static callback from the dependency property system; o is the grid whose ShowMoreRecords
        /// changed.
        /// </summary>
        private static void OnShowMoreRecordsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PODataGrid datagrid = (PODataGrid)o;
            datagrid.ShowHideMoreRecords((bool)e.NewValue);
        }

        private void ShowHideMoreRecords(bool visible)
        {
            // The null check lets ShowMoreRecords be set before the template is applied.
            if (this._moreRecordsStackPanel != null)
            {
                if (visible)
                    this._moreRecordsStackPanel.Visibility = Visibility.Visible;
                else
                    this._moreRecordsStackPanel.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
    }
}
