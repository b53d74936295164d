using System.Windows;
using System.Windows.Controls;

namespace TelriNia.Dynamix.CRM.UserControls
{
    /// <summary>
    /// A DataGrid whose default template (Themes/generic.xaml) adds the record count, the more records
    /// panel and the jump bar.
    /// </summary>
    [TemplatePart(Name = "PART_MoreRecords", Type = typeof(StackPanel))]
    [TemplatePart(Name = "PART_MoreRecordsButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_jumpBar", Type = typeof(JumpLetterBar))]
    public class PODataGrid : DataGrid
    {
        public PODataGrid()
        {
            // Pointing the style key at this type makes Silverlight apply the PODataGrid style
            // from Themes/generic.xaml instead of the plain DataGrid template.
            this.DefaultStyleKey = typeof(PODataGrid);
        }
    }
}
