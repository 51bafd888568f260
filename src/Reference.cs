using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace velrilio.ws_ba
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [WebServiceBindingAttribute(Name = "BAControlSearchSoap", Namespace = "http://tempuri.org/")]
    public partial class BAControlSearch : SoapHttpClientProtocol
    {
        /// <remarks/>
        [SoapDocumentMethodAttribute("http://tempuri.org/GetBADataByControl", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string[] GetBADataByControl(string controller, string StartTime, string EndTime)
        {
            object[] results = this.Invoke("GetBADataByControl", new object[] { controller, StartTime, EndTime });
            return ((string[])(results[0]));
        }
    }

    /// <remarks/>
    public partial class GetBADataByControlCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal GetBADataByControlCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
        }
    }

    /// <remarks/>
    public partial class HelloWorldCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal HelloWorldCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
        }
    }
}

namespace velrilio.ellarel
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [WebServiceBindingAttribute(Name = "SendMessageSoap", Namespace = "http://tempuri.org/")]
    public partial class SendMessage : SoapHttpClientProtocol
    {
        /// <remarks/>
        [SoapDocumentMethodAttribute("http://tempuri.org/Send", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Result Send(int BuildingNumber, int Unit, int Layer, int Room, string Message)
        {
            object[] results = this.Invoke("Send", new object[] { BuildingNumber, Unit, Layer, Room, Message });
            return ((Result)(results[0]));
        }
    }

    /// <remarks/>
    [XmlTypeAttribute(Namespace = "http://tempuri.org/")]
    public partial class Result
    {
        /// <remarks/>
        public bool ResultVal;

        /// <remarks/>
        public string ResultDesc;
    }

    /// <remarks/>
    public partial class SendCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal SendCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
        }
    }
}

namespace velrilio.localhost
{
    /// <remarks/>
    public partial class ReadTableDataCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal ReadTableDataCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
        }
    }
}
