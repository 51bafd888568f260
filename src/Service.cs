/*
 * Exposes customer sync, CardInfo, FixInfo, BAControl, message sending and room code conversion as
 * SOAP web methods, and each call builds a new worker object to do the work. Customer changes
 * return a ReturnCode. Queries return a DataTable that goes through Named first. SendMessage
 * returns a bool, with text coming back through its ref parameter.
 */
using System.Data;
using System.Web.Services;
using COSystemLib.Base;

namespace velrilio
{
    /// <summary>
    /// The web service of web/Service.asmx. Each method creates the class that does the work and calls it.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    public class Service : WebService
    {
        [WebMethod]
        public ReturnCode SyncCustomer(string RoomCode, string CustomerCode, string CustomerName, string gender, string birthday, string Remark)
        {
            return new CustomerSync().SyncCustomer(RoomCode, CustomerCode, CustomerName, gender, birthday, Remark);
        }

        [WebMethod]
        public ReturnCode SyncRelationCustomer(string CustomerCode, string Relation, string Name, string Gender, string Birthday)
        {
            return new CustomerSync().SyncRelationCustomer(CustomerCode, Relation, Name, Gender, Birthday);
        }

        [WebMethod]
        public ReturnCode DelRelationCustomer(string CustomerCode)
        {
            return new CustomerSync().DelRelationCustomer(CustomerCode);
        }

        [WebMethod]
        public DataTable QueryCardInfo(string CustomerCode)
        {
            return Named(new CardInfo().QueryCardInfo(CustomerCode), "CardInfo");
        }

        [WebMethod]
        public DataTable QueryFixInfo(string StartTime, string EndTime, string title, string BuildingNo, string Unit, string Room)
        {
            return Named(new FixInfo().Query(StartTime, EndTime, title, BuildingNo, Unit, Room), "FixInfo");
        }

        [WebMethod]
        public DataTable QueryFixInfoByMinID(string StartTime, string EndTime, string title, string BuildingNo, string Unit, string Room, string MinID)
        {
            // Same as QueryFixInfo, but MinID goes to the Query overload that takes it; both
            // results are named FixInfo.
            return Named(new FixInfo().Query(StartTime, EndTime, title, BuildingNo, Unit, Room, MinID), "FixInfo");
        }

        [WebMethod]
        public DataTable GetBAControlData(string BAControlName, string StartTime, string EndTime, string BAStatus)
        {
            return Named(new BAControl().GetBAControlData(BAControlName, StartTime, EndTime, BAStatus), "BAControl");
        }

        [WebMethod]
        public bool SendMessage(int BuildingNumber, int Unit, int Layer, int Room, string Message, ref string ReturnInfo)
        {
            // The namespace is written out because inside this class the name SendMessage refers
            // to this method; the callee fills ReturnInfo, and that text goes back to the SOAP
            // caller.
            return new velrilio.SendMessage().Send(BuildingNumber, Unit, Layer, Room, Message, ref ReturnInfo);
        }

        [WebMethod]
        public string TransformRoomCode(string RoomCode)
        {
            return PublicFuns.TransformRoomCode(RoomCode);
        }

        // A DataTable needs a name to be serialized.
        private static DataTable Named(DataTable dt, string tableName)
        {
            // A null result is returned as is; otherwise the same DataTable object is renamed and
            // returned, not a copy.
            if (dt != null)
            {
                dt.TableName = tableName;
            }
            return dt;
        }
    }
}
