/*
 * Looks up the cards for one owner code by joining cards through their scope, door unit, building
 * unit, person, owner and house tables, and returns the raw query result.
 */
using System.Data;
using System.Web;
using System.Web.Security;

using COSystemLib.Base;

namespace velrilio
{
    public class CardInfo
    {
        public CardInfo()
        {
        }

        /// <summary>
        /// 状态 is '中心已发卡' only when 卡适用范围.状态 is 1; a card with no scope row gets the other label.
        /// Because the WHERE clause filters on f.物业业主编码, cards whose owner join finds nothing are
        /// dropped. A card with several scope rows appears once per row. The ReturnCode is not
        /// checked, so a failed query returns an empty table.
        /// </summary>
        public DataTable QueryCardInfo(string CustomerCode)
        {
            string strQuery = "";
            strQuery ="SELECT a.卡拥有人, a.CardID,a.卡记录时间,CASE WHEN b.状态=1 then '中心已发卡' else '中心已登记' end as 状态,c.门口号,d.单元号,d.单元名称,g.物业房屋编码 FROM 卡 a \r\n"
                    +"LEFT JOIN 卡适用范围 b ON a.卡ID=b.卡ID \r\n"
                    +"LEFT JOIN 单元门口机 c ON b.门口机ID=c.门口机ID \r\n"
                    +"LEFT JOIN 楼单元 d ON c.单元ID=d.单元ID \r\n"
	                +"LEFT JOIN 人员信息 e ON a. 人员ID=e.人员ID \r\n"
	                +"LEFT JOIN 业主 f ON e.业主ID=f.业主ID \r\n"
                    +"LEFT JOIN 房屋信息 g ON a.房屋ID=g.房屋ID \r\n"
                    +"WHERE f.物业业主编码='"+PublicFuns.SqlText(CustomerCode)+"' \r\n";
            DataTable dt = new DataTable();
            DataSource_.Query(strQuery, null, dt);
            return dt;
        }

    }
}
