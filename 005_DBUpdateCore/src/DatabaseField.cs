/*
 * Holds the model definition of one table column: its name, abstract DBFieldType, size, change
 * date, optional SET expression, NOT NULL flag and computed expression. The first constructor
 * takes the values directly and parses the change date from text. The second works out the type
 * and size from SQL type text. UpdateTables compares these definitions with the live database and
 * applies only those whose FieldChanged is later than its LastRepairDate.
 */
using System;
using System.Linq;
using System.Xml.Serialization;


namespace DBUpdateCore
{
    public class DatabaseField
    {
        public string FieldName = "";
        public DBFieldType FieldType = DBFieldType.Text;
        public int FieldSize = 0;
        /// <summary>
        /// The second constructor never sets this, so fields built from SQL type text keep this
        /// default change date.
        /// </summary>
        public DateTime FieldChanged = new DateTime(2016, 1, 1);
        public string SetStatement = "";
        public bool NotNullable = false;
        public string ComputedExpression = "";

        public DatabaseField (string fieldName, DBFieldType fieldType,int fieldSize,string dateAddedOrChanged,string setStatement="",bool notNullable=false,string computedExpression="")
        {
            FieldName = fieldName;
            FieldType=fieldType; 
            FieldSize=fieldSize;
            FieldChanged = DBUpdateUtil.ParseTextDate(dateAddedOrChanged);
            SetStatement = setStatement;
            ComputedExpression = computedExpression;
            NotNullable=notNullable;
        }
        /// <summary>
        /// Works out FieldType and FieldSize from SQL type text. "DECIMAL(20,8)" gives size 20 (the
        /// part before the comma) and Decimal; "VARCHAR(50)" gives 50 and Text; any text containing
        /// IDENTITY gives Identity with size 0. Matching is exact and case-sensitive, so an
        /// unlisted or lowercase type keeps the default Text.
        /// </summary>
        public DatabaseField(string fieldName,string fieldAlterSQL)
        {
            FieldName = fieldName;
            string sqltype = "";
            if (fieldAlterSQL.Contains("IDENTITY"))
            {
                sqltype = "IDENTITY";
            }
            else
            {
                // The size is read only when at least one character lies between the parentheses,
                // so "VARCHAR()" gives 0.
                if (fieldAlterSQL.Contains("(")
                    && fieldAlterSQL.Contains(")")
                    && fieldAlterSQL.IndexOf("(") < fieldAlterSQL.IndexOf(")") - 1)
                    FieldSize = int.Parse(fieldAlterSQL.Substring(fieldAlterSQL.IndexOf("(") + 1, fieldAlterSQL.IndexOf(")") - fieldAlterSQL.IndexOf("(") - 1).Split(',')[0]);
                else
                    FieldSize = 0;
                if (fieldAlterSQL.Contains("("))
                    sqltype = fieldAlterSQL.Substring(0, fieldAlterSQL.IndexOf("("));
                else
                    sqltype = fieldAlterSQL;
            }
            switch (sqltype)
            {
                case "VARCHAR":
                    FieldType = DBFieldType.Text;
                    break;
                case "TEXT":
                    FieldType = DBFieldType.Memo;
                    break;
                case "DATETIME":
                    FieldType = DBFieldType.DateTime;
                    break;
                case "SMALLINT":
                    FieldType = DBFieldType.Integer;
                    break;
                case "INT":
                    FieldType = DBFieldType.Long;
                    break;
                case "IDENTITY":
                    FieldType = DBFieldType.Identity;
                    break;
                case "FLOAT":
                    FieldType = DBFieldType.Float;
                    break;
                case "DECIMAL":
                    FieldType = DBFieldType.Decimal;
                    break;
            }

        }
    }
}
