/*
 * Gives a typed Current property that returns the base class's current context cast to WebContext,
 * hiding the base property of the same name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ServiceModel.DomainServices.Client.ApplicationServices;

namespace MultipleImageUploader
{
    public sealed class WebContext : WebContextBase
    {
        public WebContext()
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
