using System.Web;
using System.Web.Security;
using System.Web.Services.Description;
using System.Xml.Serialization;
using System.Web.Services;

using COSystemLib.Base;

namespace velrilio
{
    namespace ws_ba {
        /// <remarks/>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
        public delegate void GetBADataByControlCompletedEventHandler(object sender, GetBADataByControlCompletedEventArgs e);

        /// <remarks/>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
        public delegate void HelloWorldCompletedEventHandler(object sender, HelloWorldCompletedEventArgs e);
    }

    namespace ellarel
    {
        /// <remarks/>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
        public delegate void SendCompletedEventHandler(object sender, SendCompletedEventArgs e);
    }

    namespace localhost
    {
        /// <remarks/>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
        public delegate void ReadTableDataCompletedEventHandler(object sender, ReadTableDataCompletedEventArgs e);
    }
}
