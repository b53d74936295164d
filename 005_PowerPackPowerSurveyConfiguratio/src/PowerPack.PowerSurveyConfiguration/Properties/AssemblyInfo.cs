using System;
using System.Runtime.CompilerServices;

namespace TelriNia.Xrm.PowerPack.PowerSurveyConfiguration
{
    class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
