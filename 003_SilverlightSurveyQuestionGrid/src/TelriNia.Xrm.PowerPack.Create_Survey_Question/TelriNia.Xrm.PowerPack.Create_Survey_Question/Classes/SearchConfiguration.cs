/*
 * One search setting: an entity attribute, an operator and an integer field number.
 */
using System.Windows;

namespace TelriNia.Xrm.PowerPack.Create_Survey_Question.Classes
{
    public class SearchConfiguration
    {
        public string EntityAttribute { get; set; }
        public string SearchOperator { get; set; }
        public int SharepointField { get; set; }
    }
}
