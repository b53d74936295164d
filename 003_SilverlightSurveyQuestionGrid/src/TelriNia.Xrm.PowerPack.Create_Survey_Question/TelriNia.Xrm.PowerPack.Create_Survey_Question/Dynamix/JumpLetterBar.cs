using System.Windows.Controls;

namespace TelriNia.Dynamix.CRM.UserControls
{
    /// <summary>
    /// The jump bar part of the PODataGrid template.
    /// </summary>
    public class JumpLetterBar : Control
    {
    }
}
