/*
 * Writes owner and resident data from a property system into the 业主 and 人员信息 tables. SyncCustomer
 * updates or inserts the owner of a house, plus the owner's own person row, in one batch of T-SQL.
 * SyncRelationCustomer adds a non-owner resident under every owner with a given code, and
 * DelRelationCustomer removes all such residents. Calling delete before re-adding therefore
 * replaces an owner's list rather than appending to it. Each method builds literal SQL, with
 * quotes doubled by PublicFuns.SqlText, and hands it to DataSource_.Execute.
 */
using System.Data;
using System.Web;
using System.Web.Security;

using COSystemLib.Base;

namespace velrilio
{
    public class CustomerSync
    {
        public CustomerSync()
        {
        }

        public ReturnCode SyncCustomer(string RoomCode, string CustomerCode, string CustomerName, string gender, string birthday, string Remark)
        {
            // Each value is escaped once here because it is reused in several literals below.
            RoomCode = PublicFuns.SqlText(RoomCode);
            CustomerCode = PublicFuns.SqlText(CustomerCode);
            CustomerName = PublicFuns.SqlText(CustomerName);
            gender = PublicFuns.SqlText(gender);
            birthday = PublicFuns.SqlText(birthday);
            Remark = PublicFuns.SqlText(Remark);
            string strQuery = "";
            // If no house has the room code, the batch does nothing and the Execute result is
            // still returned. For an existing owner, the name and code are updated (Remark is
            // not), and the owner's person row is updated or created. With no owner, one is
            // inserted, SCOPE_IDENTITY picks up its new ID, and the person row is added. 是否为业主=1
            // marks the owner's own row.
            strQuery += " DECLARE @HouseID INT \r\n"
                     +" DECLARE @NewCustomerID INT \r\n"
                     +" SELECT @HouseID=房屋ID FROM 房屋信息 WHERE 物业房屋编码='" + RoomCode + "' \r\n"
                     +" IF @HouseID IS NOT NULL \r\n"
                     +" BEGIN \r\n"
                     +"   IF EXISTS(SELECT 1 FROM 业主 WHERE 房屋ID=@HouseID) \r\n"
                     +"   BEGIN \r\n"
                     +"     SELECT @NewCustomerID=业主ID FROM 业主 WHERE 房屋ID=@HouseID \r\n"
                     +"     UPDATE 业主 SET 业主名='" + CustomerName + "',物业业主编码='" + CustomerCode + "' WHERE 房屋ID=@HouseID  \r\n"
                     +"     IF EXISTS(SELECT 1 FROM 人员信息 WHERE 是否为业主=1 AND 业主ID = @NewCustomerID) \r\n"
                     +"        UPDATE 人员信息 SET 姓名='" + CustomerName + "',性别='" + gender + "',生日='" + birthday + "' WHERE 是否为业主=1 AND 业主ID=@NewCustomerID \r\n"
                     +"     ELSE \r\n"
                     +"        INSERT INTO 人员信息(姓名,性别,生日,是否为业主,与业主关系,业主ID,人员录入时间) \r\n"
                     +"        VALUES('" + CustomerName + "','" + gender + "','" + birthday + "',1,'业主',@NewCustomerID,getdate()) \r\n"
                     +"   END \r\n"
                     +"   ELSE \r\n"
                     +"   BEGIN \r\n"
                     +"     INSERT INTO 业主(业主名,物业业主编码,业主信息描述,房屋ID,业主录入时间) \r\n"
                     +"     VALUES('" + CustomerName + "','" + CustomerCode + "','" + Remark + "',@HouseID,getdate()) \r\n"
                     +"     SELECT @NewCustomerID=SCOPE_IDENTITY() \r\n"
                     +"     INSERT INTO 人员信息(姓名,性别,生日,是否为业主,与业主关系,业主ID,人员录入时间) \r\n"
                     +"     VALUES('" + CustomerName + "','" + gender + "','" + birthday + "',1,'业主',@NewCustomerID,getdate()) \r\n"
                     +"   END \r\n"
                     +" END \r\n";
            // The ReturnCode comes straight from Execute: 100 on success, or -110 with the message
            // on a SqlException.
            ReturnCode rtCode = DataSource_.Execute(strQuery, null);
            return rtCode;
        }

        /// <summary>
        /// Builds one INSERT per owner whose code matches and runs them together as a single batch.
        /// strCustomerID is placed unquoted; it comes from the query result, not from the caller.
        /// </summary>
        public ReturnCode SyncRelationCustomer(string CustomerCode, string Relation, string Name, string Gender,string Birthday)
        {
            string strQuery = "";
            string strInsCustomers = "";
            string strCustomerID = "";
            strQuery = "SELECT 业主ID FROM 业主 WHERE 物业业主编码='" + PublicFuns.SqlText(CustomerCode) + "' \r\n";
            DataTable dt = new DataTable();
            DataSource_.Query(strQuery, null, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i <= dt.Rows.Count - 1; i++)
                {
                    strCustomerID = dt.Rows[i]["业主ID"].ToString();
                    strInsCustomers += "INSERT INTO 人员信息(姓名,性别,生日,是否为业主,与业主关系,业主ID,人员录入时间) \r\n"
                        +" VALUES('"+PublicFuns.SqlText(Name)+"','"+PublicFuns.SqlText(Gender)+"','"+PublicFuns.SqlText(Birthday)+"',0,'"+PublicFuns.SqlText(Relation)+"',"+strCustomerID+",getdate()) \r\n";
                }
            }

            ReturnCode rtCode = new ReturnCode();
            // When no owner has the code, no SQL runs and -100 is returned, which is distinct from
            // the -110 that a database error gives.
            rtCode.Code = -100;
            if (strInsCustomers.Length>0)
            {
                rtCode = DataSource_.Execute(strInsCustomers, null);
            }

            return rtCode;
        }

        public ReturnCode DelRelationCustomer(string CustomerCode)
        {
            string strQuery = "";
            // Only rows with 是否为业主=0 are deleted, so the owner's own person row remains. An
            // unknown code deletes nothing.
            strQuery = "DELETE FROM 人员信息 WHERE 是否为业主=0 AND 业主ID IN(SELECT 业主ID FROM 业主 WHERE 物业业主编码='" + PublicFuns.SqlText(CustomerCode) + "')";        

            ReturnCode rtCode = DataSource_.Execute(strQuery, null);
            return rtCode;
        }
    }
}
