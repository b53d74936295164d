namespace TelriNia.Xrm.PowerPack.CompleteSurvey
{
    class AssemblyInfoAttribute: System.Attribute
    {
        
        public AssemblyInfoAttribute(string str)
        {
         
        }
    }
}
