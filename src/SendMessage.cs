/*
 * Sends a text message to one room, addressed by BuildingNumber, Unit, Layer and Room, through a
 * web service. The service address comes from the WebServiceURL_SendMessage entry in
 * velrilio.config, with a built-in address as fallback. Send returns the service's success flag
 * and passes its description back through ReturnInfo.
 */
using System.Web;
using System.Web.Security;
using System.Xml;
using COSystemLib.Base;

namespace velrilio
{
    public class SendMessage
    {
        public SendMessage()
        {
        }

        public bool Send(int BuildingNumber, int Unit, int Layer, int Room, string Message, ref string ReturnInfo)
        {
            string strUrl = GetUrl();
            if (string.IsNullOrEmpty(strUrl))
            {
                strUrl = "http://203.0.113.10:801/WebService/SendMessage.asmx";
            }
            ellarel.SendMessage ws = new ellarel.SendMessage();
            ws.Url = strUrl;
            // A new proxy is made for each call. No exception is caught here, so a service failure
            // reaches the caller.
            ellarel.Result retSendInfo = ws.Send(BuildingNumber, Unit, Layer, Room, Message);
            ReturnInfo = retSendInfo.ResultDesc;
            return retSendInfo.ResultVal;
        }

        private string GetUrl()
        {
            string strURLValues = "";
            // MapPath needs a current HTTP request, and this line runs outside the try. The path
            // resolves to bin\velrilio.config under the application root.
            string configFile = System.Web.HttpContext.Current.Server.MapPath("~/bin/velrilio.config");
            try
            {
                //得到配置信息
                using (System.Xml.XmlReader xr = System.Xml.XmlReader.Create(configFile))
                {
                    string strkey;
                    //取得表达式集合  
                    while (xr.ReadToFollowing("add"))
                    {
                        strkey = xr.GetAttribute("key");
                        // The last matching add element wins; a missing file or bad XML leaves an
                        // empty string.
                        if (strkey == "WebServiceURL_SendMessage")
                        {
                            strURLValues = xr.GetAttribute("value");
                        }
                    }
                }
            }
            catch
            {
                strURLValues = "";
            }
            return strURLValues;
        }
    }
}
