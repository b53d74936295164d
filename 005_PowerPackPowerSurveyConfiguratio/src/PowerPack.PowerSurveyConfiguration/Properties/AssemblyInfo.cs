using System;
using System.Runtime.CompilerServices;

namespace A
{
    class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
