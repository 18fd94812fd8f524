/*
 * Builds SQL command text as plain strings for Access, Access2007, MSSQL and MySQL, with the
 * DatabaseType property picking the dialect wherever the text differs. The select, insert, update
 * and delete builders take their condition and order text verbatim. That text is meant to come
 * from the CreateCondition family, CombineConditions and OrderBy, which return fragments rather
 * than full statements. Parameterised builders name placeholders "@" plus the column name, with a
 * row or position index for multi-row and IN forms, so the caller must bind parameters with
 * exactly those names. Literal values go through ConvertValueToString for dialect-specific
 * quoting. Schema text is built by feeding CreateColumn and CreateConstraintQuery output into
 * CreateTableQuery or the AlterTable methods.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Cylerio.CommonLibrary.Database
{
    /// <summary>
    /// The only state is DatabaseType. Every builder returns a new string and touches no
    /// connection, so the only call order that matters is setting the dialect before building
    /// dialect-dependent text.
    /// </summary>
    [ComVisible(false)]
    public class QueryBuilder
    {
        /// <summary>
        /// Read each time a dialect-dependent string is built: INSERT IGNORE, DROP and CREATE
        /// TABLE, column types, IS NULL, and literal formatting. Changing it affects only strings
        /// built afterwards.
        /// </summary>
        public DatabaseType DatabaseType { get; set; }

        public QueryBuilder(DatabaseType databaseType)
        {
            this.DatabaseType = databaseType;
        }


        /// <summary>
        /// With no condition the result is "DELETE FROM tableName;", a statement with no WHERE
        /// clause at all.
        /// </summary>
        public string CreateDeleteQuery(string tableName)
        {
            return CreateDeleteQuery(tableName, null);
        }

        public string CreateDeleteQuery(string tableName, string condition)
        {
            // The condition is appended verbatim after a space, so it must carry its own WHERE
            // keyword, as the CreateCondition family produces when includeWhere is true.
            string query = String.Format("DELETE FROM {0}", tableName);

            if (!String.IsNullOrEmpty(condition))
                query += " " + condition;

            query += ";";
            return query;
        }


        /// <summary>
        /// This is identical to the full CreateSelectQuery except that isDistinct is forced to
        /// true, so the text starts with "SELECT DISTINCT".
        /// </summary>
        public string CreateSelectDistinctQuery(string[] columnNames, string from, string condition, string orderBy, bool closeQuery)
        {
            return CreateSelectQuery(columnNames, from, condition, orderBy, closeQuery, true);
        }

        /// <summary>
        /// The shorter select overloads chain down with null condition and orderBy, closeQuery true
        /// and isDistinct false, so they always end in a semicolon.
        /// </summary>
        public string CreateSelectQuery(string[] columnNames, string from)
        {
            return CreateSelectQuery(columnNames, from, null);
        }

        public string CreateSelectQuery(string[] columnNames, string from, string condition)
        {
            return CreateSelectQuery(columnNames, from, condition, null);
        }

        public string CreateSelectQuery(string[] columnNames, string from, string condition, string orderBy)
        {
            return CreateSelectQuery(columnNames, from, condition, orderBy, true, false);
        }

        /// <summary>
        /// Pieces are appended in SQL clause order: column list, FROM, condition, then order. For
        /// example, ({"a","b"}, "T", "WHERE a = 1", "ORDER BY a ASC ", true, false) yields "SELECT
        /// a, b FROM T WHERE a = 1 ORDER BY a ASC ;".
        /// </summary>
        public string CreateSelectQuery(string[] columnNames, string from, string condition, string orderBy, bool closeQuery, bool isDistinct)
        {
            string query = "SELECT ";

            if (isDistinct) query += "DISTINCT ";

            // A null column array selects every column with "*". Otherwise the names are joined
            // with ", " and no separator follows the last one.
            if (columnNames == null)
                query += "*";
            else
                for (int i = 0; i < columnNames.Length; i++)
                {
                    query += columnNames[i];
                    if (i < columnNames.Length - 1)
                        query += ", ";
                }


            // The from text is inserted verbatim, so a join fragment from CreateJoinQuery can be
            // passed here instead of a single table name.
            query += String.Format(" FROM {0}", from);


            // The condition must come before the order text because SQL requires WHERE to precede
            // ORDER BY; each is skipped when null or empty.
            if (!String.IsNullOrEmpty(condition))
                query += " " + condition;

            if (!String.IsNullOrEmpty(orderBy))
                query += " " + orderBy;

            // Passing closeQuery false leaves off the semicolon, so the text can be embedded in a
            // larger statement, for example as the selectQuery of CreateInsertSelectQuery.
            if (closeQuery)
                query += ";";

            return query;
        }

        public string CreateSelectIdentityQuery()
        {
            return "SELECT @@IDENTITY;";
        }


        public string CreateInsertQueryWithParameters(string tableName, string[] parameters)
        {
            // The null argument cannot convert to int, so this binds to the (tableName,
            // parameters, condition) overload. The result is a single row whose placeholders carry
            // no row index, such as "@a".
            return CreateInsertQueryWithParameters(tableName, parameters, null);
        }

        public string CreateInsertQueryWithParameters(string tableName, string[] parameters, int numberOfRows)
        {
            return CreateInsertQueryWithParameters(tableName, parameters, numberOfRows, false);
        }
        public string CreateInsertQueryWithParameters(string tableName, string[] parameters, int numberOfRows, bool ignore)
        {
            return CreateInsertQueryWithParameters(tableName, parameters, null, numberOfRows, ignore);
        }
        public string CreateInsertQueryWithParameters(string tableName, string[] parameters, string condition, int numberOfRows, bool ignore)
        {
            string[][] values = new string[numberOfRows][];
            // The row index is appended directly to the name, so the caller must add parameters
            // named "@a0", "@a1" and so on to the command.
            for (int i = 0; i < numberOfRows; i++)
            {
                values[i] = new string[parameters.Length];
                for (int j = 0; j < parameters.Length; j++)
                    values[i][j] = "@" + parameters[j] + i.ToString();
            }

            return CreateInsertBaseQuery(tableName, parameters, values, condition, ignore);
        }


        /// <summary>
        /// This is the single-row form: each column name becomes "@" plus the name, with no index,
        /// and insert IGNORE is always off.
        /// </summary>
        public string CreateInsertQueryWithParameters(string tableName, string[] parameters, string condition)
        {
            string[] values = new string[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
                values[i] = "@" + parameters[i];

            return CreateInsertBaseQuery(tableName, parameters, values, condition, false);
        }


        /// <summary>
        /// The shorter literal-value insert overloads default condition to null and ignore to
        /// false.
        /// </summary>
        public string CreateInsertQuery(string tableName, string[] columnNames, object[] values)
        {
            return CreateInsertQuery(tableName, columnNames, values, null, false);
        }

        public string CreateInsertQuery(string tableName, string[] columnNames, object[] values, bool ignore)
        {
            return CreateInsertQuery(tableName, columnNames, values, null, ignore);
        }

        public string CreateInsertQuery(string tableName, string[] columnNames, object[] values, string condition)
        {
            return CreateInsertQuery(tableName, columnNames, values, condition, false);
        }

        /// <summary>
        /// Values pair with columnNames by position. Each value is turned into SQL literal text by
        /// ConvertValueToString, so strings get quoted and null becomes NULL.
        /// </summary>
        public string CreateInsertQuery(string tableName, string[] columnNames, object[] values, string condition, bool ignore)
        {
            string[] ValuesString = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
                ValuesString[i] = ConvertValueToString(values[i]);

            return CreateInsertBaseQuery(tableName, columnNames, ValuesString, condition, ignore);
        }


        /// <summary>
        /// Wraps the single value list in a one-element jagged array, so the multi-row builder
        /// emits exactly one tuple.
        /// </summary>
        public string CreateInsertBaseQuery(string tableName, string[] columnNames, string[] values, string condition, bool ignore)
        {
            return CreateInsertBaseQuery(tableName, columnNames, new[] { values }, condition, ignore);
        }

        /// <summary>
        /// The shared insert builder. The column list is written once, and each inner array of
        /// values becomes one parenthesised tuple. The values are copied verbatim, so they must
        /// already be placeholders or literal text.
        /// </summary>
        public string CreateInsertBaseQuery(string tableName, string[] columnNames, string[][] values, string condition, bool ignore)
        {
            string query = "INSERT ";

            // The IGNORE keyword is written only for MySQL. For any other dialect the ignore flag
            // has no effect on the text.
            if (ignore && DatabaseType == DatabaseType.MySQL)
                query += "IGNORE ";
            

            query += String.Format("INTO {0} (", tableName);

            for (int i = 0; i < columnNames.Length; i++)
            {
                query += columnNames[i];
                if (i < columnNames.Length - 1)
                    query += ", ";
            }

            query += ") VALUES ";

            // Tuples are separated by ", " and none follows the last one. An inner array's length
            // is not compared with the column count.
            for (int i = 0; i < values.Length; i++)
            {
                query += "(";
                for (int j = 0; j < values[i].Length; j++)
                {
                    query += values[i][j];
                    if (j < values[i].Length - 1)
                        query += ", ";
                }
                query += ")";

                if (i < values.Length - 1) query += ", ";
            }

            // Any condition text is appended after the VALUES list, verbatim and after a space.
            if (!String.IsNullOrEmpty(condition))
                query += " " + condition;

            query += ";";

            return query;
        }


        /// <summary>
        /// Here parameters are column names written into the column list, not placeholders. The
        /// selectQuery should be built without its own semicolon, because one is appended at the
        /// end.
        /// </summary>
        public string CreateInsertSelectQuery(string tableName, string[] parameters, string selectQuery)
        {
            string query = String.Format("INSERT INTO {0} (", tableName);

            for (int i = 0; i < parameters.Length; i++)
            {
                query += parameters[i];
                if (i < parameters.Length - 1)
                    query += ", ";
            }

            query += ")";

            // When selectQuery is null or empty the result is only "INSERT INTO T (a, b);".
            if (!String.IsNullOrEmpty(selectQuery))
                query += " " + selectQuery;

            query += ";";

            return query;
        }


        /// <summary>
        /// These two overloads pass a null condition, so the resulting UPDATE has no WHERE clause.
        /// </summary>
        public string CreateUpdateQueryWithParameters(string tableName, KeyValuePair<string, string>[] columnNames_Parameters)
        {
            return CreateUpdateQueryWithParameters(tableName, columnNames_Parameters, null);
        }

        public string CreateUpdateQueryWithParameters(string tableName, string[] columnNames)
        {
            return CreateUpdateQueryWithParameters(tableName, columnNames, null);
        }

        public string CreateUpdateQueryWithParameters(string tableName, KeyValuePair<string, string>[] columnNames_Parameters, string condition)
        {
            List<KeyValuePair<string, string>> toSend = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < columnNames_Parameters.Length; i++)
            {
                string value = (columnNames_Parameters[i].Value ?? "@" + columnNames_Parameters[i].Key);
                toSend.Add(new KeyValuePair<string, string>(columnNames_Parameters[i].Key, value));
            }
            return CreateUpdateBaseQuery(tableName, toSend.ToArray(), condition);
        }

        public string CreateUpdateQueryWithParameters(string tableName, string[] columnNames, string condition)
        {
            
            List<KeyValuePair<string, string>> zipped = new List<KeyValuePair<string, string>>();
            foreach (string columnName in columnNames)
            {
                KeyValuePair<string, string> pair = new KeyValuePair<string, string>(columnName,"@" + columnName);
                // Because the value is always "@" plus the key, both tests detect the same repeat.
                // The first occurrence is kept and later ones are skipped, preserving the input
                // order.
                if(!zipped.Any(kvp => { return kvp.Key == pair.Key || kvp.Value == pair.Value; }))
                    zipped.Add(pair);
            }

            return CreateUpdateBaseQuery(tableName, zipped.ToArray(), condition);
        }

        /// <summary>
        /// Values become SQL literals through ConvertValueToString before the assignments are
        /// built, so text is quoted and null writes NULL.
        /// </summary>
        public string CreateUpdateQuery(string tableName, KeyValuePair<string, object>[] columnNames_Values, string condition)
        {
            List<KeyValuePair<string, string>> toSend = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < columnNames_Values.Length; i++)
            {
                toSend.Add(new KeyValuePair<string, string>(columnNames_Values[i].Key, ConvertValueToString(columnNames_Values[i].Value)));
            }
            return CreateUpdateBaseQuery(tableName, toSend.ToArray(), condition);
        }

        public string CreateUpdateQuery(string tableName, KeyValuePair<string, object>[] columnNames_Values)
        {
            return CreateUpdateQuery(tableName, columnNames_Values, null);
        }


        /// <summary>
        /// Takes parallel arrays: names and values pair by position, and the condition is optional,
        /// defaulting to null.
        /// </summary>
        public string CreateUpdateQuery(string tableName, string[] columnNames, object[] values, string condition = null)
        {
            string[] ValuesString = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
                ValuesString[i] = ConvertValueToString(values[i]);

            return CreateUpdateBaseQuery(tableName, columnNames, ValuesString, condition);
        }

        public string CreateUpdateBaseQuery(string tableName, KeyValuePair<string, string>[] columnNames_Values, string condition)
        {
            string query = String.Format("UPDATE {0} SET ", tableName);

            for (int i = 0; i < columnNames_Values.Length; i++)
            {
                query += columnNames_Values[i].Key + "=" +  columnNames_Values[i].Value;
                if (i < columnNames_Values.Length - 1 )
                    query += ", ";
            }

            if (!String.IsNullOrEmpty(condition))
                query += " " + condition;

            query += ";";

            return query;
        }


        /// <summary>
        /// Pairs are formed by position. Extra values are ignored, and fewer values than names make
        /// the indexing throw IndexOutOfRangeException when ToArray runs the projection.
        /// </summary>
        public string CreateUpdateBaseQuery(string tableName, string[] columnNames, string[] values, string condition)
        {
            // Just zipping without proper checks to see if number of params matches, etc.
            var zipped = columnNames.Select((t, i) => new KeyValuePair<string, string>(t, values[i])).ToArray();


            return CreateUpdateBaseQuery(tableName, zipped, condition);
        }


        /// <summary>
        /// The four join helpers differ only in the keyword they pass to CreateJoinQuery.
        /// </summary>
        public string CreateFullJoinQuery(string tableName1, string tableName2, string onField)
        {
            return CreateJoinQuery(tableName1, "FULL JOIN", tableName2, onField);
        }

        public string CreateRightJoinQuery(string tableName1, string tableName2, string onField)
        {
            return CreateJoinQuery(tableName1, "RIGHT JOIN", tableName2, onField);
        }

        public string CreateLeftJoinQuery(string tableName1, string tableName2, string onField)
        {
            return CreateJoinQuery(tableName1, "LEFT JOIN", tableName2, onField);
        }

        public string CreateInnerJoinQuery(string tableName1, string tableName2, string onField)
        {
            return CreateJoinQuery(tableName1, "INNER JOIN", tableName2, onField);
        }

        /// <summary>
        /// Returns a bare fragment with no FROM and no semicolon, such as "A LEFT JOIN B ON A.id =
        /// B.id", ready for the from argument of CreateSelectQuery. The onField text is used
        /// verbatim as the ON expression.
        /// </summary>
        public string CreateJoinQuery(string tableName1, string joinField, string tableName2, string onField)
        {
            return tableName1 + " " + joinField + " " + tableName2 + " ON " + onField;
        }


        [Obsolete("Too limited. Use equals conditions with parameter and combine them with CombineConditions.")]
        public string CreateCondition(string[] parameters)
        {
            string query = "WHERE (";
            for (int i = 0; i < parameters.Length; i++)
            {
                query += parameters[i] + " = @" + parameters[i];
                if (i < parameters.Length - 1)
                    query += " AND ";
            }
            query += ")";

            return query;
        }

        public string CreateConditionWithInWithParameters(string columnName, int numberOfParameters, bool isNot = false, bool includeWhere = true)
        {
            string str = "";
            for (int i = 0; i < numberOfParameters; i++)
            {
                str += "@" + columnName + i;
                if (i < numberOfParameters - 1)
                    str += ", ";

            }
            return CreateConditionWithIn(columnName, str, isNot, includeWhere);
        }

        public string CreateConditionWithInWithParameters(string columnName, string[] parameterNames, bool isNot = false, bool includeWhere = true)
        {
            string str = "";
            for (int i = 0; i < parameterNames.Length; i++)
            {
                if (parameterNames[i] == null)
                {
                    str += "@" + columnName + i;
                }
                else
                {
                    str += parameterNames[i];
                }
                if (i < parameterNames.Length - 1)
                    str += ", ";

            }
            return CreateConditionWithIn(columnName, str, isNot, includeWhere);
        }

        /// <summary>
        /// Same as the overload above, but the column is qualified with the table name in the
        /// condition. Generated placeholders still use only columnName, and items are joined with "
        /// , ".
        /// </summary>
        public string CreateConditionWithInWithParameters(string tableName, string columnName, string[] parameterNames, bool isNot = false, bool includeWhere = true)
        {
            string str = "";
            for (int i = 0; i < parameterNames.Length; i++)
            {
                if (parameterNames[i] == null)
                {
                    str += "@" + columnName + i;
                }
                else
                {
                    str += parameterNames[i];
                }
                if (i < parameterNames.Length - 1)
                    str += " , ";

            }
            return CreateConditionWithIn(tableName, columnName, str, isNot, includeWhere);
        }

        /// <summary>
        /// A null or empty array returns null instead of a condition, and CombineConditions skips
        /// null entries. Otherwise each value is made a literal, so ("Id", {1, 2}) gives "WHERE Id
        /// IN (1 , 2)".
        /// </summary>
        public string CreateConditionWithIn(string columnName, object[] values, bool isNot = false, bool includeWhere = true)
        {
            if (values == null || values.Length == 0)
                return null;

            string str = "";
            for (int i = 0; i < values.Length; i++)
            {
                str += ConvertValueToString(values[i]);
                if (i < values.Length - 1)
                    str += " , ";

            }
            return CreateConditionWithIn(columnName, str, isNot, includeWhere);
        }

        /// <summary>
        /// This is the table-qualified literal form: ("T", "Id", {1, 2}) gives "WHERE T.Id IN (1,
        /// 2)". Null or empty input returns null, as above.
        /// </summary>
        public string CreateConditionWithIn(string tableName, string columnName, object[] values, bool isNot = false, bool includeWhere = true)
        {
            if (values == null || values.Length == 0)
                return null;

            string str = "";
            for (int i = 0; i < values.Length; i++)
            {
                str += ConvertValueToString(values[i]);
                if (i < values.Length - 1)
                    str += ", ";

            }
            return CreateConditionWithIn(tableName, columnName, str, isNot, includeWhere);
        }

        /// <summary>
        /// The values string is wrapped in parentheses untouched. Only null returns null; an empty
        /// string still yields "IN ()".
        /// </summary>
        public string CreateConditionWithIn(string columnName, string values, bool isNot = false, bool includeWhere = true)
        {
            if (values == null)
                return null;

            string final = "(" + values + ")";

            return CreateCondition(columnName, "IN", final, isNot, includeWhere); ;
        }

        /// <summary>
        /// Qualifies the column as tableName plus "." plus columnName before building the IN
        /// condition.
        /// </summary>
        public string CreateConditionWithIn(string tableName, string columnName, string values, bool isNot = false, bool includeWhere = true)
        {
            if (values == null)
                return null;

            string final = "(" + values + ")";

            return CreateCondition(tableName + "." + columnName, "IN", final, isNot, includeWhere); ;
        }

        /// <summary>
        /// The equals-with-parameter family defaults to isNot false and includeWhere true. A null
        /// parameter falls back to "@" plus the column name.
        /// </summary>
        public string CreateEqualsConditionWithParameter(string columnName, string parameter, bool isNot, bool includeWhere)
        {
            return CreateConditionWithParameter(columnName, " = ", parameter, isNot, includeWhere);
        }

        public string CreateEqualsConditionWithParameter(string columnName, string parameter, bool isNot)
        {
            return CreateEqualsConditionWithParameter(columnName, parameter, isNot, true);
        }

        public string CreateEqualsConditionWithParameter(string columnName, string parameter)
        {
            return CreateEqualsConditionWithParameter(columnName, parameter, false, true);
        }


        /// <summary>
        /// The equals-with-literal family turns the value into SQL text first: ("Name", "x") gives
        /// "WHERE Name  =  'x'", and a null value writes NULL.
        /// </summary>
        public string CreateEqualsCondition(string columnName, object value, bool isNot, bool includeWhere)
        {
            return CreateConditionWithObject(columnName, " = ", value, isNot, includeWhere);
        }

        public string CreateEqualsCondition(string columnName, object value, bool isNot)
        {
            return CreateEqualsCondition(columnName, value, isNot, true);
        }

        public string CreateEqualsCondition(string columnName, object value)
        {
            return CreateEqualsCondition(columnName, value, false);
        }


        /// <summary>
        /// This mirrors the equals-with-parameter family with the " &lt; " operator.
        /// </summary>
        public string CreateIsSmallerConditionWithParameter(string columnName, string parameter, bool isNot, bool includeWhere)
        {
            return CreateConditionWithParameter(columnName, " < ", parameter, isNot, includeWhere);
        }

        public string CreateIsSmallerConditionWithParameter(string columnName, string parameter, bool isNot)
        {
            return CreateIsSmallerConditionWithParameter(columnName, parameter, isNot, true);

        }
        public string CreateIsSmallerConditionWithParameter(string columnName, string parameter)
        {
            return CreateIsSmallerConditionWithParameter(columnName, parameter, false, true);
        }


        /// <summary>
        /// This mirrors the equals-with-literal family with the " &lt; " operator.
        /// </summary>
        public string CreateIsSmallerCondition(string columnName, object value, bool isNot, bool includeWhere)
        {
            return CreateConditionWithObject(columnName, " < ", value, isNot, includeWhere);
        }

        public string CreateIsSmallerCondition(string columnName, object value, bool isNot)
        {
            return CreateIsSmallerCondition(columnName, value, isNot, true);

        }
        public string CreateIsSmallerCondition(string columnName, object value)
        {
            return CreateIsSmallerCondition(columnName, value, false);
        }
        


        public string CreateConditionWithParameter(string columnName, string _operator, string parameter, bool isNot, bool includeWhere)
        {
            string str = parameter ?? "@" + columnName;
            return CreateCondition(columnName, _operator, str, isNot, includeWhere);
        }

        /// <summary>
        /// The value passes through ConvertValueToString, so quoting and NULL handling follow the
        /// current DatabaseType.
        /// </summary>
        public string CreateConditionWithObject(string columnName, string _operator, object value, bool isNot, bool includeWhere)
        {
            string str = ConvertValueToString(value);
            return CreateCondition(columnName, _operator, str, isNot, includeWhere);
        }

        public string CreateCondition(string columnName, string _operator, string value, bool isNot, bool includeWhere)
        {
            string str = "";

            if (includeWhere)
                str = "WHERE ";
            if (isNot)
                str += "NOT ";
            
            str += columnName + " " + _operator + " " + value;

            return str;
        }

        /// <summary>
        /// Joins the non-empty fragments with AND or OR and adds no parentheses or WHERE of its
        /// own. It returns null when the list is null, empty, or holds only null or empty entries.
        /// </summary>
        public string CombineConditions(List<string> conditions, bool isAnd)
        {
            string query = null;
            if (conditions == null || conditions.Count == 0)
                return query;

            bool first = true;
            for (int i = 0; i < conditions.Count; i++)
            {
                // Skipping null entries here lets callers pass the null results of the IN builders
                // without checking them. For {"a", null, "b"} with isAnd true the result is "a AND
                // b".
                if (!String.IsNullOrEmpty(conditions[i]))
                {
                    if (first)
                        first = false;
                    else if (isAnd)
                        query += " AND ";
                    else
                        query += " OR ";

                    query += conditions[i];
                }
            }

            return query;
        }


        /// <summary>
        /// Each Value of true writes ASC and false writes DESC. {("Name", true), ("Date", false)}
        /// gives "ORDER BY Name ASC , Date DESC ", with a trailing space. A null or empty list
        /// returns null, which the select builder skips.
        /// </summary>
        public string OrderBy(List<KeyValuePair<string, bool>> columnNames)
        {
            if (columnNames == null || columnNames.Count == 0)
                return null;

            string query = "ORDER BY ";

            for (int i = 0; i < columnNames.Count; i++)
            {
                query += columnNames[i].Key;
                if (columnNames[i].Value)
                    query += " ASC ";
                else
                    query += " DESC ";

                if (i != columnNames.Count - 1)
                {
                    query += ", ";
                }
            }

            return query;
        }


        /// <summary>
        /// MySQL gets IFNULL and every other dialect gets ISNULL. The parameter is placed verbatim
        /// inside the parentheses.
        /// </summary>
        public string CreateIsNullQuery(string parameter)
        {
            if (DatabaseType == DatabaseType.MySQL)
                return String.Format("IFNULL({0})", parameter);
            return String.Format("ISNULL({0})", parameter);
        }

        /// <summary>
        /// DROP TABLE text for the dialect; any DatabaseType without a case below returns null.
        /// </summary>
        public string CreateDropTableQuery(string tableName)
        {
            string query = null;

            switch (DatabaseType)
            {
                case DatabaseType.Access2007:
                case DatabaseType.Access:
                    query = String.Format("drop table {0};", tableName);
                    break;
                case DatabaseType.MSSQL:
                    // On MSSQL the table name appears twice: inside a quoted literal for the
                    // INFORMATION_SCHEMA lookup and as the identifier to drop. This makes the
                    // statement do nothing when the table is absent.
                    query =
                        String.Format(
                            "IF EXISTS(SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = '{0}') DROP TABLE {0};",
                            tableName);
                    break;
                case DatabaseType.MySQL:
                    query = String.Format("drop table if exists {0};", tableName);
                    break;
            }

            return query;
        }


        /// <summary>
        /// Builds a table without extra constraints.
        /// </summary>
        public string CreateTableQuery(string tableName, string[] columns)
        {
            return CreateTableQuery(tableName, columns, null);
        }

        /// <summary>
        /// Columns are expected to be definitions from CreateColumn, and constraints to be clauses
        /// such as CreateConstraintQuery output. Only MySQL adds "if not exists".
        /// </summary>
        public string CreateTableQuery(string tableName, string[] columns, string[] constraints)
        {
            string query = null;

            // A null or empty column list returns null instead of a CREATE statement.
            if (columns == null || columns.Length == 0)
                return query;

            switch (DatabaseType)
            {
                case DatabaseType.Access2007:
                case DatabaseType.Access:
                    query = String.Format("CREATE TABLE {0} (", tableName);
                    break;
                case DatabaseType.MSSQL:
                    query = String.Format("CREATE TABLE {0} (", tableName);
                    break;
                case DatabaseType.MySQL:
                    query = String.Format("create table if not exists {0} (", tableName);
                    break;
            }

            for (int i = 0; i < columns.Length; i++)
            {
                query += columns[i];
                if (i < columns.Length - 1)
                    query += ", ";
            }

            // Each constraint is preceded by ", " so that it follows the last column inside the
            // same parentheses: "CREATE TABLE T (a int, CONSTRAINT u UNIQUE(a));".
            if (constraints != null)
            {
                foreach (string t in constraints)
                {
                    query += ", ";
                    query += t;
                }
            }

            query += ");";

            return query;
        }

        /// <summary>
        /// Only Add and Drop write a clause. Any other AlterTableType, or a null constraint, leaves
        /// just "ALTER TABLE T;".
        /// </summary>
        public string AlterTableConstraintQuery(string tableName, string constraint, AlterTableType alterTableType)
        {
            string query = String.Format("ALTER TABLE {0}", tableName);

            if (constraint != null)
            {
                if (alterTableType == AlterTableType.Add)
                    query += " ADD " + constraint;
                else if (alterTableType == AlterTableType.Drop)
                    query += " DROP " + constraint;
            }

            query += ";";

            return query;
        }

        /// <summary>
        /// Maps each AlterTableType to its clause: ADD, DROP COLUMN, ALTER COLUMN, MODIFY COLUMN or
        /// CHANGE COLUMN. The column text is appended verbatim, so for Add it is a full definition
        /// from CreateColumn. A null column leaves "ALTER TABLE T;".
        /// </summary>
        public string AlterTableColumnQuery(string tableName, string column, AlterTableType alterTableType)
        {
            string query = String.Format("ALTER TABLE {0}", tableName);

            if (column != null)
            {
                if (alterTableType == AlterTableType.Add)
                    query += " ADD " + column;
                else if (alterTableType == AlterTableType.Drop)
                    query += " DROP COLUMN " + column;
                else if (alterTableType == AlterTableType.Alter)
                    query += " ALTER COLUMN " + column;
                else if (alterTableType == AlterTableType.Modify)
                    query += " MODIFY COLUMN " + column;
                else if (alterTableType == AlterTableType.Change)
                    query += " CHANGE COLUMN " + column;
            }

            query += ";";

            return query;
        }

        /// <summary>
        /// These overloads pass length 0, so string-like types always become the long text type,
        /// and autoIncrement and isPrimaryKey default to false unless given.
        /// </summary>
        public string CreateColumn(DbType type, string name, bool isNullable, string foreignKey, string foreignKeyTable)
        {
            return CreateColumn(type, name, isNullable, 0, false, false, foreignKey, foreignKeyTable);
        }

        public string CreateColumn(DbType type, string name, bool isNullable)
        {
            return CreateColumn(type, name, isNullable, 0, false, false, null, null);
        }

        public string CreateColumn(DbType type, string name, bool isNullable, bool autoIncrement)
        {
            return CreateColumn(type, name, isNullable, 0, autoIncrement, false, null, null);
        }

        public string CreateColumn(DbType type, string name, bool isNullable, bool autoIncrement, bool isPrimaryKey)
        {
            return CreateColumn(type, name, isNullable, 0, autoIncrement, isPrimaryKey, null, null);
        }

        public string CreateColumn(DbType type, string name, bool isNullable, int length)
        {
            return CreateColumn(type, name, isNullable, length, false, false, null, null);
        }

        public string CreateColumn(DataColumn dataColumn)
        {
            return CreateColumn(dataColumn, false);
        }

        public string CreateColumn(DataColumn dataColumn, bool isPrimaryKey)
        {
            return CreateColumn(dataColumn, isPrimaryKey, null, null);
        }

        /// <summary>
        /// Takes nullability, length and auto-increment from the DataColumn. A DataColumn whose
        /// MaxLength is unset reports -1, which selects the long text type for strings.
        /// </summary>
        public string CreateColumn(DataColumn dataColumn, bool isPrimaryKey, string foreignKey, string foreignKeyTable)
        {
            DbType type = TypeToDbType(dataColumn.DataType);
            return CreateColumn(type, dataColumn.ColumnName, dataColumn.AllowDBNull, dataColumn.MaxLength, dataColumn.AutoIncrement, isPrimaryKey, foreignKey, foreignKeyTable);
        }

        /// <summary>
        /// Writes "name type", then optional auto-increment, NOT NULL and PRIMARY KEY in that
        /// order. For example, MySQL (Int32, "Id", false, 0, true, true) gives "Id int
        /// AUTO_INCREMENT NOT NULL PRIMARY KEY".
        /// </summary>
        public string CreateColumn(DbType type, string name, bool isNullable, int length, bool autoIncrement, bool isPrimaryKey, string foreignKey, string foreignKeyTable)
        {
            string typeName = "";
            switch (type)
            {
                case DbType.Int32:
                    typeName = "int";
                    break;
                // Access gets Double because it has no 8-byte integer type name in this mapping;
                // MSSQL and MySQL use BIGINT.
                case DbType.Int64:
                    //INT is 4 bytes, BIGINT is 8 bytes
                    switch (DatabaseType)
                    {
                        case DatabaseType.Access2007:
                        case DatabaseType.Access:
                            typeName = "Double";
                            break;
                        case DatabaseType.MSSQL:
                            typeName = "bigint";
                            break;
                        case DatabaseType.MySQL:
                            typeName = "BIGINT";
                            break;
                    }
                    break;
                case DbType.Single:
                    //Precision/Number Max Value/Number Min value/Size (bytes)
                    //Single                   1.5*10^-45     7.9*10^28   -7.9*10^28 to -1.5*10^-45  4
                    switch (DatabaseType)
                    {
                        case DatabaseType.Access2007:
                        case DatabaseType.Access:
                            typeName = "Single";
                            break;
                        case DatabaseType.MSSQL:
                            typeName = "float(24)";
                            break;
                        case DatabaseType.MySQL:
                            typeName = "FLOAT";
                            break;
                    }
                    break;
                case DbType.Double:
                    //Precision/Number Max Value/Number Min value/Size (bytes)
                    //Double                   5.0*10^-324    1.7*10^308 -1.7*10^308 to -5.0*10^-324    8
                    switch (DatabaseType)
                    {
                        case DatabaseType.Access2007:
                        case DatabaseType.Access:
                            typeName = "Double";
                            break;
                        case DatabaseType.MSSQL:
                            typeName = "float(53)";
                            break;
                        case DatabaseType.MySQL:
                            typeName = "DOUBLE(24,15)";
                            break;
                    }
                    break;
                // String, StringFixedLength and Object share this path. A length from 1 to 255
                // gives varchar(length), and anything else gives memo, text or mediumtext
                // depending on the dialect.
                case DbType.String:   //make this be a really long string (memo)
                case DbType.StringFixedLength:
                case DbType.Object:
                    // For example, length 100 gives "varchar(100)", while 0, -1 or 300 give the
                    // dialect's long text type.
                    if (length <= 0 || length > 255)
                    {
                        switch (DatabaseType)
                        {
                            case DatabaseType.Access2007:
                            case DatabaseType.Access:
                                typeName = "memo";
                                break;
                            case DatabaseType.MSSQL:
                                typeName = "text";
                                break;
                            case DatabaseType.MySQL:
                                typeName = "mediumtext";
                                break;
                        }
                    }
                    else
                    {
                        typeName = String.Format("varchar({0})", length);
                    }
                    break;
                // Booleans become yesno on Access, bit on MSSQL and tinyint on MySQL. That matches
                // ConvertValueToString writing 1 or 0 only for MSSQL.
                case DbType.Boolean:
                    switch (DatabaseType)
                    {
                        case DatabaseType.Access2007:
                        case DatabaseType.Access:
                            typeName = "yesno";
                            break;
                        case DatabaseType.MSSQL:
                            typeName = "bit";
                            break;
                        case DatabaseType.MySQL:
                            typeName = "tinyint";
                            break;
                    }
                    break;
                // DateTime and Decimal use the same type name for every dialect; decimals are
                // fixed at precision 28 and scale 10.
                case DbType.DateTime:
                    typeName = "DateTime";
                    break;
                case DbType.Decimal:
                    typeName = "decimal(28,10)";
                    break;
                case DbType.Guid:
                    // MySQL stores a Guid as 36 characters, the length of its hyphenated text
                    // form; the other dialects use uniqueidentifier.
                    typeName = DatabaseType == DatabaseType.MySQL ? "char(36)" : "uniqueidentifier";
                    break;
                case DbType.Int16:
                case DbType.SByte:
                    typeName = "smallint";
                    break;
            }

            // Any DbType not handled above leaves typeName empty, so only the name and a space are
            // written.
            string result = String.Format("{0} {1}", name, typeName);

            // Access and MSSQL share the identity(1,1) suffix, which starts at 1 and steps by 1;
            // MySQL uses AUTO_INCREMENT.
            if (autoIncrement)
            {
                switch (DatabaseType)
                {
                    case DatabaseType.Access2007:
                    case DatabaseType.Access:
                        result += " identity(1,1)";
                        break;
                    case DatabaseType.MSSQL:
                        result += " identity(1,1)";
                        break;
                    case DatabaseType.MySQL:
                        result += " AUTO_INCREMENT";
                        break;
                }
            }

            if (!isNullable)
                result += " NOT NULL";

            if (isPrimaryKey)
                result += " PRIMARY KEY";

            /* We disable foreign key creation from here, the reason is that a table being created might depend
               on a later table already created, for that reason we need to delay the alter table rule
            */

            return result;
        }


        /// <summary>
        /// Writes "CONSTRAINT name UNIQUE(a, b)" for use in CreateTableQuery or
        /// AlterTableConstraintQuery.
        /// </summary>
        public string CreateUniqueConstraintQuery(string constraintName, string[] columns)
        {
            return CreateConstraintQuery(constraintName, "UNIQUE", columns);
        }

        /// <summary>
        /// Builds a single CHECK expression: {"A","B"} gives "CONSTRAINT c CHECK(A IS NOT NULL AND
        /// B IS NOT NULL)". A null array gives a bare "CONSTRAINT c CHECK".
        /// </summary>
        public string CreateNotNullConstraintQuery(string constraintName, string[] columns)
        {
            return CreateConstraintQuery(constraintName, "CHECK", columns == null ? null : new[] { String.Join(" IS NOT NULL AND ", columns) + " IS NOT NULL" });
        }

        /// <summary>
        /// When columns is null, no parentheses are written at all; an empty array writes "()".
        /// </summary>
        public string CreateConstraintQuery(string constraintName, string constraintType, string[] columns)
        {
            string query = "CONSTRAINT " + constraintName + " " + constraintType;

            if (columns != null)
            {
                query += "(";
                for (int i = 0; i < columns.Length; i++)
                {
                    query += columns[i];
                    if (i < columns.Length - 1)
                        query += ", ";
                }
                query += ")";
            }

            return query;
        }


        /// <summary>
        /// Matches on the full type name; any type not listed, such as Guid or Byte, maps to
        /// Object, which CreateColumn treats as text.
        /// </summary>
        static DbType TypeToDbType(Type T)
        {
            switch (T.FullName)
            {
                case "System.Int64": return DbType.Int64;
                case "System.Int32": return DbType.Int32;
                case "System.Int16": return DbType.Int16;
                case "System.Decimal": return DbType.Decimal;
                case "System.Double": return DbType.Double;
                case "System.Boolean": return DbType.Boolean;
                // Strings map to StringFixedLength, which CreateColumn handles exactly like
                // String, so the length rule still applies.
                case "System.String": return DbType.StringFixedLength;
                case "System.DateTime": return DbType.DateTime;
                case "System.Single": return DbType.Single;
                default: return DbType.Object;
            }
        }


        /// <summary>
        /// Turns a value into SQL literal text for the current dialect. Strings are quoted and
        /// escaped, DateTimes are formatted, MSSQL booleans become 1 or 0, null becomes NULL, and
        /// everything else uses invariant-culture text.
        /// </summary>
        private string ConvertValueToString(object value)
        {
            string ValueString;

            if (value is string)
            {
                if (DatabaseType == DatabaseType.MySQL)
                {

                    // MySQL escaping is delegated to MySqlHelper.EscapeString from the MySQL
                    // connector, and the result is then wrapped in single quotes.
                    ValueString = "'" + MySql.Data.MySqlClient.MySqlHelper.EscapeString((String)value) + "'";
                }
                else
                {
                    // Other dialects double each single quote, so the text it's becomes 'it''s'.
                    ValueString = "'" + ((String)value).Replace("'", "''") + "'";
                }
            }
            else if (value is DateTime)
            {
                DateTime datetime = (DateTime)value;
                // Date parts are written without zero padding and without fractional seconds.
                // MySQL and MSSQL get single quotes, while Access and any other dialect get #
                // delimiters.
                if (DatabaseType == DatabaseType.MySQL || DatabaseType == DatabaseType.MSSQL)
                {
                    ValueString = String.Format("'{0}-{1}-{2} {3}:{4}:{5}'", datetime.Year, datetime.Month, datetime.Day, datetime.Hour, datetime.Minute, datetime.Second);
                }
                else
                {
                    ValueString = String.Format("#{0}-{1}-{2} {3}:{4}:{5}#", datetime.Year, datetime.Month, datetime.Day, datetime.Hour, datetime.Minute, datetime.Second);
                }
            }
            else if (value is bool && DatabaseType == DatabaseType.MSSQL)
            {
                // Only MSSQL turns booleans into 1 or 0; other dialects fall to the final branch,
                // where Convert.ToString gives True or False.
                if ((bool) value)
                    return "1";
                else
                    return "0";
            }
            else
            {
                // The invariant culture keeps numbers in the same form on any machine: 1.5 is
                // always written "1.5", never "1,5".
                ValueString = value == null ? "NULL" : Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            return ValueString;
        }
    }
}
