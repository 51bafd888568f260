using System.Collections;
using System.Data.SqlClient;

namespace COSystemLib.Base
{
    /// <summary>
    /// The parameters, conditions and order-bys of one command. Database_ adds the parameters to
    /// the command and appends ConditionText, then OrderBysText, to its text.
    /// </summary>
    public class ParameterList
    {
        private ArrayList parameters = new ArrayList();
        private ArrayList conditions = new ArrayList();
        private ArrayList orderBys = new ArrayList();

        public int ParametersCount
        {
            get { return parameters.Count; }
        }

        public int ConditionsCount
        {
            get { return conditions.Count; }
        }

        public int OrderBysCount
        {
            get { return orderBys.Count; }
        }

        /// <summary>
        /// " WHERE " and the conditions joined with " AND ".
        /// </summary>
        public string ConditionText
        {
            get { return " WHERE " + string.Join(" AND ", (string[])conditions.ToArray(typeof(string))); }
        }

        /// <summary>
        /// " ORDER BY " and the order-bys joined with ", ".
        /// </summary>
        public string OrderBysText
        {
            get { return " ORDER BY " + string.Join(", ", (string[])orderBys.ToArray(typeof(string))); }
        }

        public object getParameter(int i)
        {
            return parameters[i];
        }

        public void addParameter(SqlParameter param)
        {
            parameters.Add(param);
        }

        public void addCondition(string condition)
        {
            conditions.Add(condition);
        }

        public void addOrderBy(string orderBy)
        {
            orderBys.Add(orderBy);
        }
    }
}
