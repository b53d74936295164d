/*
 * The application's web context. Current casts the base class's shared instance to this type. It
 * returns null if none is set and throws if that instance is of another type.
 */
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System.Windows;
using System.Windows.Browser;

namespace TelriNia.Xrm.PowerPack.Create_Survey_Question
{
    public sealed class WebContext : WebContextBase
    {
        public WebContext()
            : base()
        {
        }

        public static new WebContext Current
        {
            get
            {
                return (WebContext)WebContextBase.Current;
            }
        }
    }
}
