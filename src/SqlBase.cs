/*
 * Wraps a SQL Server (SqlClient) connection and an OLE DB connection in two parallel classes, each
 * built from a connection string read from appSettings by key. Every public method opens the
 * shared connection, runs one statement, several statements or a query, and closes the connection
 * again. Statements are passed as plain strings or as SQL text paired with parameters:
 * SqlServerPara, SqlServerPara2 with its string-valued SqlParameter2 wrappers, or AccessPara. The
 * list and array overloads of ExecuteSql run their statements in one transaction. A failure inside
 * a method's try block is written through the error class to a daily text file under ~/ErrLog and
 * swallowed, so the caller sees only false, an empty table or 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Configuration;

namespace DataBase
{
    /// <summary>
    /// SQL Server数据库操作
    /// </summary>
    public class SqlServerPara
    {

        /// <summary>
        /// Every overload loops over this array without a null check, so it must be set. A null
        /// array throws inside the method's try block, and the call returns its failure result.
        /// </summary>
        public SqlParameter[] para;           //数据库参数
        /// <summary>
        /// Parameter names used in this text have to match the ParameterName of the entries in
        /// para, because SqlClient binds parameters by name.
        /// </summary>
        public string sql = "";               //带参数的增删改SQL
        


        public SqlServerPara()
        {

        }

        /// <summary>
        /// Stores the references as given. The same SqlParameter objects are later added to a
        /// command, so one instance shouldn't be handed to two calls at the same moment.
        /// </summary>
        public SqlServerPara(string sql,SqlParameter[] para)
        {
            this.sql = sql;
            this.para = para;
        }
    }

    /// <summary>
    /// Same pairing for OleDb commands. OleDbCommand binds text-command parameters by position
    /// rather than by name, so the array order must follow the order of the placeholders in sql.
    /// </summary>
    public class AccessPara
    {

        public OleDbParameter[] para;           //数据库参数
        public string sql = "";               //带参数的增删改SQL



        public AccessPara()
        {

        }

        public AccessPara(string sql, OleDbParameter[] para)
        {
            this.sql = sql;
            this.para = para;
        }
    }



/// <summary>
/// 数据库兼容类，用于多个SQL语言操作
/// </summary>
public class SqlServerPara2
{
    /// <summary>
    /// 参数转换方式（发现SQL参数详细类型未知的时候使用，否则使用SqlServerPara类型）
    /// </summary>
    public List<SqlParameter2> para = null;

    /// <summary>
    /// 执行带参数的增、删、改的T-SQL语句
    /// </summary>
    public string sql = "";

    /// <summary>
    /// para stays null with this constructor. It has to be assigned before the instance reaches
    /// SqlServer, which enumerates it directly.
    /// </summary>
    public SqlServerPara2() { }


    /// <summary>
    /// 第一版
    /// </summary>
    public SqlServerPara2(string sql, List<SqlParameter2> para)
    {
        this.sql = sql;
        this.para = para;
        

    }
}


/// <summary>
/// 用于发现SQL参数详细类型未知情况的自定义参数类（和原SqlPatameter类型相同）
/// </summary>
public class SqlParameter2
{
    /// <summary>
    /// Built once in the constructor. The overloads add this same instance to their command's
    /// Parameters collection.
    /// </summary>
    public SqlParameter Para = null;

    /// <summary>
    /// The value is always a string, and SqlClient converts it to the given SqlDbType when the
    /// command runs, so a string that can't be converted makes the call fail. size is applied only
    /// when it isn't "0" and IsInt32 accepts it. For example, "50" sets Size to 50, while "0" or
    /// "abc" leave the default. A null size passes IsInt32 and sets Size to 0.
    /// </summary>
    public SqlParameter2(string fieldName, string value,SqlDbType type,string size)
    {
        Para = new SqlParameter();
        Para.ParameterName = fieldName;
        Para.SqlDbType = type;
        if(size != "0" && utils.IsInt32(size))
        {
            Para.Size = Convert.ToInt32(size);

        }
        Para.Value = value;
    }
}

/// <summary>
    /// 数据库操作
    /// </summary>
    public class SqlServer
    {



        #region 属性
        /// <summary>
        /// One connection per instance, shared by all methods. Each public call opens it on entry
        /// and closes it before returning, so it stays closed between calls, and two simultaneous
        /// calls on one instance would use the same connection.
        /// </summary>
        public SqlConnection myConn;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数，初始化数据库连接
        /// </summary>
        public SqlServer(string KeyName)
        {
            // The key must be present in appSettings. A missing key yields null and ToString
            // throws, so the constructor fails instead of a later call.
            string ConnectionString = ConfigurationManager.AppSettings[KeyName].ToString();
            myConn = new SqlConnection(ConnectionString);
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 打开数据库连接
        /// </summary>
        private void Open()
        {
            // Calling Open on a connection that is already open does nothing, so Open never throws
            // for a second open.
            if (myConn != null && myConn.State != ConnectionState.Open)
            {
                myConn.Open();
            }
        }
        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        private void Close()
        {
            if (myConn != null && myConn.State == ConnectionState.Open)
            {
                myConn.Close();
            }
        }
        #endregion

        #region 会影响数据库表中的数据的SQL语言操作-增加、删除、修改------------------------------------------------------
        /// <summary>
        /// 执行添加、删除、修改SQL语句（返回事务处理结果，旧版本）
        /// </summary>
        public bool ExecuteSql(string[] sql)
        {
            // Open and BeginTransaction run before the try, so a failure to connect or to start
            // the transaction reaches the caller as an exception, not as false.
            this.Open();
            SqlCommand myCommand = new SqlCommand();
            SqlTransaction sqlTrans = myConn.BeginTransaction();
            myCommand.Connection = myConn;
            myCommand.Transaction = sqlTrans;
            bool ReturnResult = false;
            try
            {

                // All statements share one command and one transaction. If the third of five
                // statements fails, the first two are rolled back and the method returns false. An
                // empty array commits nothing and returns true.
                for (int i = 0; i < sql.Length; i++)
                {
                    myCommand.CommandText = sql[i].ToString();
                    myCommand.ExecuteNonQuery();
                }
                sqlTrans.Commit();
                ReturnResult = true;

            }
            catch (Exception ex)
            {
                sqlTrans.Rollback();
                myCommand.Dispose();
                // Logs the message and swallows the exception, so ReturnResult stays false.
                new error(ex.Message);
            }
            myCommand.Dispose();
            this.Close();
            return ReturnResult;
        }
        /// <summary>
        /// 执行添加、删除、修改SQL语句（返回事务处理结果，新版本）
        /// </summary>
        public bool ExecuteSql(List<string> sql)
        {
            // Same transaction rules as the array overload. A null list throws inside the try, is
            // rolled back and logged, and the method returns false.
            this.Open();
            SqlCommand myCommand = new SqlCommand();
            SqlTransaction sqlTrans = myConn.BeginTransaction();
            myCommand.Connection = myConn;
            myCommand.Transaction = sqlTrans;
            bool ReturnResult = false;
            try
            {
                foreach ( string item in sql)
                {
                    myCommand.CommandText = item;
                    myCommand.ExecuteNonQuery();
                }
                sqlTrans.Commit();
                ReturnResult = true;

            }
            catch (Exception ex)
            {
                sqlTrans.Rollback();
                myCommand.Dispose();
                new error(ex.Message);
            }
            myCommand.Dispose();
            this.Close();
            return ReturnResult;
        }
        /// <summary>
        /// 重载方法，用于有参数的多条查询方法
        /// </summary>
        public bool ExecuteSql(List<SqlServerPara> src)
        {
            this.Open();
            SqlCommand myCommand = new SqlCommand();
            SqlTransaction sqlTrans = myConn.BeginTransaction();
            myCommand.Connection = myConn;
            myCommand.Transaction = sqlTrans;
            bool ReturnResult = false;
            try
            {
                // A null element or a null item.para throws here, inside the try, so the whole
                // batch is rolled back.
                foreach (SqlServerPara item in src)
                {
                    myCommand.CommandText = item.sql;
                    // Each statement gets only its own parameters: they are added, the statement
                    // runs, and Clear empties the collection before the next item. Because of
                    // this, parameter names may repeat from one item to the next.
                    foreach (SqlParameter para in item.para)
                    {
                        myCommand.Parameters.Add(para);
                    }
                    myCommand.ExecuteNonQuery();
                    myCommand.Parameters.Clear();
                }

                // Commit is reached only after every item has run, so the batch is all or nothing.
                sqlTrans.Commit();
                ReturnResult = true;

            }
            catch (Exception ex)
            {
                sqlTrans.Rollback();
                myCommand.Dispose();
                new error(ex.Message);
            }
            myCommand.Dispose();
            this.Close();
            return ReturnResult;   
        }
        /// <summary>
        /// 重载方法，用于有参数可变数据类型的多条查询方法
        /// </summary>
        public bool ExecuteSql(List<SqlServerPara2> src)
        {
            this.Open();
            SqlCommand myCommand = new SqlCommand();
            SqlTransaction sqlTrans = myConn.BeginTransaction();
            myCommand.Connection = myConn;
            myCommand.Transaction = sqlTrans;
            bool ReturnResult = false;
            try
            {
                foreach (SqlServerPara2 item in src)
                {
                    myCommand.CommandText = item.sql;
                    // Adds the wrapped SqlParameter, not the SqlParameter2 wrapper itself.
                    foreach (SqlParameter2 para in item.para)
                    {
                        myCommand.Parameters.Add(para.Para);
                    }
                    myCommand.ExecuteNonQuery();
                    myCommand.Parameters.Clear();
                }

                sqlTrans.Commit();
                ReturnResult = true;

            }
            catch (Exception ex)
            {
                sqlTrans.Rollback();
                myCommand.Dispose();
                new error(ex.Message);
            }
            myCommand.Dispose();
            this.Close();
            return ReturnResult;
        }
        #endregion

        #region 会改变的SQL语言操作-增加、删除、修改------------------------------------------------------
        /// <summary>
        /// 重载方法，用于非参数、单条增删改查询数据
        /// </summary>
        public bool ExecuteSql(string sql)
        {
            // This overload starts no transaction, so the single statement runs in the server's
            // autocommit mode and the result only says whether it threw.
            this.Open();
            SqlCommand myCommand = new SqlCommand();
            myCommand.Connection = myConn;
            bool ReturnResult = false;
            try
            {
                myCommand.CommandText = sql.ToString();
                myCommand.ExecuteNonQuery();
                ReturnResult = true;

            }
            catch (Exception ex)
            {
                myCommand.Dispose();
                new error(ex.Message);
            }
            myCommand.Dispose();
            this.Close();
            return ReturnResult;
        }
        /// <summary>
        /// 重载方法，用于有参数、单条增删改查询数据
        /// </summary>
        public bool ExecuteSql(SqlServerPara src)
        {
            this.Open();
            SqlCommand myCommand = new SqlCommand();
            myCommand.Connection = myConn;
            bool ReturnResult = false;
            try
            {
                // A null src.para throws here, inside the try, so the method returns false instead
                // of throwing.
                foreach(SqlParameter param in src.para)
                {
                    myCommand.Parameters.Add(param);
                }
                myCommand.CommandText = src.sql.ToString();
                myCommand.ExecuteNonQuery();
                ReturnResult = true;

            }
            catch (Exception ex)
            {
                myCommand.Dispose();
                new error(ex.Message);
            }
            // Clearing releases the parameters, which can belong to only one collection at a
            // time, so the caller can pass the same ones to another call.
            myCommand.Parameters.Clear();
            myCommand.Dispose();
            this.Close();
            return ReturnResult;
        }
        /// <summary>
        /// 重载方法，用于有参数、单条增删改查询数据
        /// </summary>
        public bool ExecuteSql(SqlServerPara2 src)
        {
            this.Open();
            SqlCommand myCommand = new SqlCommand();
            myCommand.Connection = myConn;
            bool ReturnResult = false;
            try
            {
                // Each SqlParameter2 contributes its prebuilt Para. The string values are
                // converted to their SqlDbType only when ExecuteNonQuery runs.
                foreach (SqlParameter2 param in src.para)
                {
                    myCommand.Parameters.Add(param.Para);
                }
                myCommand.CommandText = src.sql.ToString();
                myCommand.ExecuteNonQuery();
                ReturnResult = true;

            }
            catch (Exception ex)
            {
                myCommand.Dispose();
                new error(ex.Message);
            }
            myCommand.Parameters.Clear();
            myCommand.Dispose();
            this.Close();
            return ReturnResult;
        }
        #endregion

        #region 不改变数据库中的数据的语言操作，只有查询-----------------------------------------
        /// <summary>
        /// 重载方法，用于非参数的查询操作，返回一个数据库
        /// </summary>
        public DataTable DataTable(string sql)
        {
            this.Open();
            DataTable myTable = new DataTable();
            try
            {
                
                // The SQL text goes to the adapter exactly as passed. Values built into it need
                // their quotes doubled, as utils.CheckStr does.
                SqlDataAdapter dataAdapter = new SqlDataAdapter(sql, myConn);
                // Fill leaves the connection in the state it found it, so the Close below is what
                // closes it after the query, whether or not it fails. A query with no rows gives a
                // table with its columns and no rows. A failed query returns the new table without
                // rows.
                dataAdapter.Fill(myTable);
                dataAdapter.Dispose();
            }
            catch (Exception ex)
            {
                new error(ex.Message);
            }
            this.Close();
            return myTable;
        }
        /// <summary>
        /// 重载方法，用于有参数的查询操作，返回一个数据库
        /// </summary>
        public DataTable DataTable(SqlServerPara src)
        {
            this.Open();
            DataTable myTable = new DataTable();
            try
            {
                // The command is built inside the try, so a null src.para, a bad parameter or a
                // failed Fill all end in the catch, and the method returns an empty table.
                SqlCommand myCommand = new SqlCommand();
                myCommand.Connection = myConn;
                myCommand.CommandText = src.sql;
                foreach(SqlParameter param in src.para)
                {
                    myCommand.Parameters.Add(param);
                }
                   
                SqlDataAdapter dataAdapter = new SqlDataAdapter();
                dataAdapter.SelectCommand = myCommand;
                dataAdapter.Fill(myTable);
                // Clear is reached only after a successful Fill. After a failure, the caller's
                // parameters stay attached to this command.
                myCommand.Parameters.Clear();
                dataAdapter.Dispose();
            }
            catch (Exception ex)
            {
                new error(ex.Message);
            }
            this.Close();
            return myTable;
        }
        /// <summary>
        /// 重载方法，用于多参数的查询操作，返回一个数据库
        /// </summary>
        public DataTable DataTable(SqlServerPara2 src)
        {
            this.Open();
            DataTable myTable = new DataTable();
            try
            {
                SqlCommand myCommand = new SqlCommand();
                myCommand.Connection = myConn;
                myCommand.CommandText = src.sql;
                // Same flow as the SqlServerPara overload, except that each SqlParameter2 wrapper
                // supplies its inner Para.
                foreach (SqlParameter2 param in src.para)
                {
                    myCommand.Parameters.Add(param.Para);
                }

                SqlDataAdapter dataAdapter = new SqlDataAdapter();
                dataAdapter.SelectCommand = myCommand;
                dataAdapter.Fill(myTable);
                myCommand.Parameters.Clear();
                dataAdapter.Dispose();
            }
            catch (Exception ex)
            {
                new error(ex.Message);
            }
            this.Close();
            return myTable;
        }
        /// <summary>
        /// 重载方法，用于非参数性的查询操作，返回单行单列值
        /// </summary>
        public int Scalar(string strSQL)
        {
            this.Open();
            SqlCommand myCommand = new SqlCommand();
            myCommand.Connection = myConn;
            myCommand.CommandText = strSQL; 
            // rst starts at 0 and stays 0 when there are no rows, when the first column is NULL,
            // or when an error occurs, so a return of 0 can't tell an empty result from a failure.
            int rst = 0;
            try
            {
                // ExecuteScalar returns the first column of the first row. It returns null when
                // there are no rows and DBNull.Value when that column is NULL.
                object obj = myCommand.ExecuteScalar();
                if (obj != null && obj != DBNull.Value)  //进行强制转换前，首先要进行必要的验证，  
                {                                 //以防止编译通过但运行时发生错误。  
                    // Unboxing succeeds only for a boxed Int32. A SQL Server COUNT gives int and
                    // passes, while a bigint or decimal result throws InvalidCastException, which
                    // the catch turns into 0.
                    rst = (int)obj;   //进行显示转换或使用Convert方  
                }
                
            }
            catch (Exception ex)
            {
                new error(ex.Message);
                rst = 0;
            }
            this.Close();
            return rst;
        }
        /// <summary>
        /// 重载方法，用于有参数情况下的非查询性操作，返回单行单列值
        /// </summary>
        public int Scalar(SqlServerPara src)
        {
            this.Open();
            SqlCommand myCommand = new SqlCommand();
            myCommand.Connection = myConn;
            myCommand.CommandText = src.sql;
            int rst = 0;
            try
            {
                // Parameters are added inside the try, so a null src.para is logged and gives 0.
                foreach (SqlParameter param in src.para)
                {
                    myCommand.Parameters.Add(param);
                }
                object obj = myCommand.ExecuteScalar();
                if (obj != null && obj != DBNull.Value)  //进行强制转换前，首先要进行必要的验证，  
                {                                 //以防止编译通过但运行时发生错误。  
                    rst = (int)obj;   //进行显示转换或使用Convert方法  
                }

            }
            catch (Exception ex)
            {
                new error(ex.Message);
                rst = 0;
            }
            // Unlike DataTable, Clear here runs after the try, so the caller's parameters are
            // released whether the query succeeded or failed.
            myCommand.Parameters.Clear();
            this.Close();
            return rst;
        }
        /// <summary>
        /// 重载方法，用于多参数情况下的非查询性操作，返回单行单列值
        /// </summary>
        public int Scalar(SqlServerPara2 src)
        {
            this.Open();
            SqlCommand myCommand = new SqlCommand();
            myCommand.Connection = myConn;
            myCommand.CommandText = src.sql;
            int rst = 0;
            try
            {
                // Same as the SqlServerPara overload, with each wrapper's inner Para added.
                foreach (SqlParameter2 param in src.para)
                {
                    myCommand.Parameters.Add(param.Para);
                }
                object obj = myCommand.ExecuteScalar();
                if (obj != null && obj != DBNull.Value)  //进行强制转换前，首先要进行必要的验证，  
                {                                 //以防止编译通过但运行时发生错误。  
                    rst = (int)obj;   //进行显示转换或使用Convert方法  
                }

            }
            catch (Exception ex)
            {
                new error(ex.Message);
                rst = 0;
            }
            myCommand.Parameters.Clear();
            this.Close();
            return rst;
        }
        #endregion

        #region 测试方法
        private void Test1()
        {
            string sql = "Inser into Test(Fields) values(@Field1,@UserId2)";
            SqlParameter[] para = new SqlParameter[]
            {
                new SqlParameter("@UserId1","准备传的值"),
                new SqlParameter("@UserId2","准备传的值")
            };
            ExecuteSql(new SqlServerPara(sql,para));
        }
        #endregion
    }
    #region 具有兼容性的数据库
    /// <summary>
    /// 具有兼容性的数据库操作
    /// </summary>
    public class Aceess
    {


        #region 属性
        /// <summary>
        /// Follows the same open-per-call lifecycle as SqlServer.myConn, over OLE DB.
        /// </summary>
        public OleDbConnection myConn;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数，初始化数据库连接
        /// </summary>
        public Aceess(string KeyName)
        {
            // The same precondition as SqlServer applies: a key missing from appSettings makes
            // ToString throw here.
            string ConnectionString = ConfigurationManager.AppSettings[KeyName].ToString();
            myConn = new OleDbConnection(ConnectionString);
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 打开数据库连接
        /// </summary>
        private void Open()
        {
            if (myConn != null && myConn.State != ConnectionState.Open)
            {
                myConn.Open();
            }
        }
        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        private void Close()
        {
            if (myConn != null && myConn.State == ConnectionState.Open)
            {
                myConn.Close();
            }
        }
        #endregion

        #region 会影响数据库表中的数据的SQL语言操作-增加、删除、修改------------------------------------------------------
        /// <summary>
        /// 执行添加、删除、修改SQL语句（返回事务处理结果，旧版本）
        /// </summary>
        public bool ExecuteSql(string[] sql)
        {
            this.Open();
            OleDbCommand myCommand = new OleDbCommand();
            // BeginTransaction runs before the try, so a provider or connection that can't start a
            // transaction throws to the caller.
            OleDbTransaction sqlTrans = myConn.BeginTransaction();
            myCommand.Connection = myConn;
            myCommand.Transaction = sqlTrans;
            bool ReturnResult = false;
            try
            {

                // All statements run in one transaction. Any failure rolls back the statements
                // already run, and the method returns false.
                for (int i = 0; i < sql.Length; i++)
                {
                    myCommand.CommandText = sql[i].ToString();
                    myCommand.ExecuteNonQuery();
                }
                sqlTrans.Commit();
                ReturnResult = true;

            }
            catch (Exception ex)
            {
                sqlTrans.Rollback();
                myCommand.Dispose();
                new error(ex.Message);
            }
            myCommand.Dispose();
            this.Close();
            return ReturnResult;
        }
        /// <summary>
        /// 执行添加、删除、修改SQL语句（返回事务处理结果，新版本）
        /// </summary>
        public bool ExecuteSql(List<string> sql)
        {
            this.Open();
            OleDbCommand myCommand = new OleDbCommand();
            OleDbTransaction sqlTrans = myConn.BeginTransaction();
            myCommand.Connection = myConn;
            myCommand.Transaction = sqlTrans;
            bool ReturnResult = false;
            try
            {
                // A null list throws inside the try, so it is rolled back and the method returns
                // false.
                foreach (string item in sql)
                {
                    myCommand.CommandText = item;
                    myCommand.ExecuteNonQuery();
                }
                sqlTrans.Commit();
                ReturnResult = true;

            }
            catch (Exception ex)
            {
                sqlTrans.Rollback();
                myCommand.Dispose();
                new error(ex.Message);
            }
            myCommand.Dispose();
            this.Close();
            return ReturnResult;
        }
        /// <summary>
        /// 重载方法，用于有参数的多条查询方法
        /// </summary>
        public bool ExecuteSql(List<AccessPara> src)
        {
            this.Open();
            OleDbCommand myCommand = new OleDbCommand();
            OleDbTransaction sqlTrans = myConn.BeginTransaction();
            myCommand.Connection = myConn;
            myCommand.Transaction = sqlTrans;
            bool ReturnResult = false;
            try
            {
                foreach (AccessPara item in src)
                {
                    myCommand.CommandText = item.sql;
                    // Parameters bind by position, so each item's array must list values in the
                    // order its placeholders appear. Clear resets the collection for the next
                    // item.
                    foreach (OleDbParameter para in item.para)
                    {
                        myCommand.Parameters.Add(para);
                    }
                    myCommand.ExecuteNonQuery();
                    myCommand.Parameters.Clear();
                }

                // Commit is reached only after every item has run.
                sqlTrans.Commit();
                ReturnResult = true;

            }
            catch (Exception ex)
            {
                sqlTrans.Rollback();
                myCommand.Dispose();
                new error(ex.Message);
            }
            myCommand.Dispose();
            this.Close();
            return ReturnResult;
        }
        #endregion

        #region 会改变的SQL语言操作-增加、删除、修改------------------------------------------------------
        /// <summary>
        /// 重载方法，用于非参数、单条增删改查询数据
        /// </summary>
        public bool ExecuteSql(string sql)
        {
            this.Open();
            OleDbCommand myCommand = new OleDbCommand();
            myCommand.Connection = myConn;
            bool ReturnResult = false;
            try
            {
                // This overload starts no transaction: it runs the single statement and reports
                // only whether it threw.
                myCommand.CommandText = sql.ToString();
                myCommand.ExecuteNonQuery();
                ReturnResult = true;

            }
            catch (Exception ex)
            {
                myCommand.Dispose();
                new error(ex.Message);
            }
            myCommand.Dispose();
            this.Close();
            return ReturnResult;
        }
        /// <summary>
        /// 重载方法，用于有参数、单条增删改查询数据
        /// </summary>
        public bool ExecuteSql(AccessPara src)
        {
            this.Open();
            OleDbCommand myCommand = new OleDbCommand();
            myCommand.Connection = myConn;
            bool ReturnResult = false;
            try
            {
                // A null src.para throws inside the try and gives false. Array order must match
                // the placeholder order in src.sql.
                foreach (OleDbParameter param in src.para)
                {
                    myCommand.Parameters.Add(param);
                }
                myCommand.CommandText = src.sql.ToString();
                myCommand.ExecuteNonQuery();
                ReturnResult = true;

            }
            catch (Exception ex)
            {
                myCommand.Dispose();
                new error(ex.Message);
            }
            // Runs after the try, so the caller's parameters are detached whether or not the
            // statement succeeded.
            myCommand.Parameters.Clear();
            myCommand.Dispose();
            this.Close();
            return ReturnResult;
        }
        #endregion

        #region 不改变数据库中的数据的语言操作，只有查询-----------------------------------------
        /// <summary>
        /// 重载方法，用于非参数的查询操作，返回一个数据库
        /// </summary>
        public DataTable DataTable(string sql)
        {
            this.Open();
            DataTable myTable = new DataTable();
            try
            {

                // The adapter builds its own select command from sql on myConn, which is already
                // open. A failure is logged and the empty table is returned.
                OleDbDataAdapter dataAdapter = new OleDbDataAdapter(sql, myConn);
                dataAdapter.Fill(myTable);
                dataAdapter.Dispose();
            }
            catch (Exception ex)
            {
                new error(ex.Message);
            }
            this.Close();
            return myTable;
        }

        /// <summary>
        /// 重载方法，用于非参数性的查询操作，返回单行单列值
        /// </summary>
        public int Scalar(string strSQL)
        {
            this.Open();
            OleDbCommand myCommand = new OleDbCommand();
            myCommand.Connection = myConn;
            myCommand.CommandText = strSQL;
            int rst = 0;
            try
            {
                // Returns null when there are no rows and DBNull.Value when the first column is
                // NULL. Both leave rst at 0.
                object obj = myCommand.ExecuteScalar();
                if (obj != null && obj != DBNull.Value)  //进行强制转换前，首先要进行必要的验证，  
                {                                 //以防止编译通过但运行时发生错误。  
                    // As in SqlServer.Scalar, only a boxed Int32 unboxes. Any other numeric type
                    // throws, and the catch returns 0.
                    rst = (int)obj;   //进行显示转换或使用Convert方  
                }

            }
            catch (Exception ex)
            {
                new error(ex.Message);
                rst = 0;
            }
            this.Close();
            return rst;
        }
        /// <summary>
        /// 重载方法，用于有参数情况下的非查询性操作，返回单行单列值
        /// </summary>
        public int Scalar(AccessPara src)
        {
            this.Open();
            OleDbCommand myCommand = new OleDbCommand();
            myCommand.Connection = myConn;
            myCommand.CommandText = src.sql;
            int rst = 0;
            try
            {
                // Values are bound in array order, not by name.
                foreach (OleDbParameter param in src.para)
                {
                    myCommand.Parameters.Add(param);
                }
                object obj = myCommand.ExecuteScalar();
                if (obj != null && obj != DBNull.Value)  //进行强制转换前，首先要进行必要的验证，  
                {                                 //以防止编译通过但运行时发生错误。  
                    rst = (int)obj;   //进行显示转换或使用Convert方法  
                }

            }
            catch (Exception ex)
            {
                new error(ex.Message);
                rst = 0;
            }
            // Clear runs whether or not the query succeeded, so the parameters can be reused by
            // the caller.
            myCommand.Parameters.Clear();
            this.Close();
            return rst;
        }
        /// <summary>
        /// 重载方法，用于有参数的查询操作，返回一个数据库
        /// </summary>
        public DataTable DataTable(AccessPara src)
        {
            this.Open();
            DataTable myTable = new DataTable();
            try
            {
                OleDbCommand myCommand = new OleDbCommand();
                myCommand.Connection = myConn;
                myCommand.CommandText = src.sql;
                // Placeholders are filled in array order, so a wrong order silently swaps values
                // instead of failing.
                foreach (OleDbParameter param in src.para)
                {
                    myCommand.Parameters.Add(param);
                }
                // The adapter takes myCommand as its SelectCommand, and Fill runs it on the
                // connection already opened above.
                OleDbDataAdapter dataAdapter = new OleDbDataAdapter(myCommand);
                dataAdapter.Fill(myTable);
                // Reached only after a successful Fill.
                myCommand.Parameters.Clear();
                dataAdapter.Dispose();
            }
            catch (Exception ex)
            {
                new error(ex.Message);
            }
            this.Close();
            return myTable;
        }
        #endregion

        #region 公用方法
        #endregion

        #region 测试方法
        private void Test1()
        {
            string sql = "Inser into Test(Fields) values(@Field1,@UserId2)";
            OleDbParameter[] para = new OleDbParameter[]
            {
                new OleDbParameter("@UserId1","准备传的值"),
                new OleDbParameter("@UserId2","准备传的值")
            };
            ExecuteSql(new AccessPara(sql, para));
        }
        private void Test2()
        {
            List<AccessPara> src = new List<AccessPara>();
            string sql = "";

            OleDbParameter[] para = null;


            sql = "Inser into Test(Fields) values(@Field1,@UserId2)";
            para = new OleDbParameter[]
            {
                new OleDbParameter("@UserId1","准备传的值"),
                new OleDbParameter("@UserId2","准备传的值")
            };
            src.Add(new AccessPara(sql, para));

            sql = "Inser into Test2(Fields) values(@Field1,@UserId2)";
            para = new OleDbParameter[]
            {
                new OleDbParameter("@UserId1","准备传的值"),
                new OleDbParameter("@UserId2","准备传的值")
            };
            src.Add(new AccessPara(sql, para));
            ExecuteSql(src);
        }
        /// <summary>
        /// 带参数的查询示例
        /// </summary>
        private void Test3()
        {
            string sql = "Select * from Test where Where Field=@Filed";
            OleDbParameter[] para = new OleDbParameter[]
            {
                new OleDbParameter("@UserId","准备传的值")
            };

            DataTable dt = this.DataTable(new AccessPara(sql, para));


        }
        /// <summary>
        /// 带参数的数量查询示例
        /// </summary>
        private void Test4()
        {
            string sql = "Select Count(1) from Test where Where Field=@Filed";
            OleDbParameter[] para = new OleDbParameter[]
            {
                new OleDbParameter("@UserId","准备传的值")
            };

            int result = this.Scalar(new AccessPara(sql, para));


        }
        #endregion
    }
    /// <summary>
    /// 数据处理日志
    /// </summary>
    public class error
    {
        // One lock for all requests in the process: the writer opens the day's file exclusively,
        // so a second request logging at the same time would otherwise throw.
        private static readonly object fileLock = new object();

        /// <summary>
        /// 构造方法，输出操作异常信息
        /// </summary>
        /// <param name="ex"></param>
        public error(string ex)
        {
            // Paths come from HttpContext.Current.Server.MapPath, so logging works only while an
            // ASP.NET request is being handled. The folder is created the first time it is
            // missing.
            if (!System.IO.Directory.Exists(System.Web.HttpContext.Current.Server.MapPath("~/ErrLog")))
            {
                System.IO.Directory.CreateDirectory(System.Web.HttpContext.Current.Server.MapPath("~/ErrLog"));
            }
            // The file name is the current local date in yyyy-MM-dd form followed by Log.txt, so
            // each day starts a new file.
            string date = System.DateTime.Now.ToString("yyyy-MM-dd");
            string path = System.Web.HttpContext.Current.Server.MapPath("~/ErrLog/" + date + "Log.txt");
            lock (fileLock)
            {
                // Opens in append mode with Encoding.Default, which is the system ANSI code page
                // under System.Web's framework.
                System.IO.StreamWriter sr = new System.IO.StreamWriter(path, true, System.Text.Encoding.Default);
                // Keeps each message on one line: each Environment.NewLine pair becomes a space,
                // so "a\r\nb" is written as "a b" on Windows, while a lone "\n" is kept.
                sr.WriteLine(ex.Replace(Environment.NewLine, " "));
                sr.Dispose();
                sr.Close();
            }
        }
    }
    /// <summary>
    /// 工具类
    /// </summary>
    public class utils
    {
        public utils()
        {

        }
        /// <summary>
        /// 检查字符串信息，过滤特殊字符串
        /// </summary>
        /// <param name="input">输入信息</param>
        /// <returns>返回字符串</returns>
        public static string CheckStr(object input)
        {
            try
            {
                if (input == null)
                {
                    return "";
                }
                // Doubles each single quote so the text can sit inside a '...' SQL literal: it's
                // becomes it''s. A null input, or a ToString that throws, gives an empty string.
                return input.ToString().Replace("'", "''");
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// 判断是不是日期
        /// </summary>
        /// <param name="input"></param>
        /// <returns>true:是，false:不是</returns>
        public static bool IsDate(string input)
        {
            try
            {
                // Convert.ToDateTime parses with the current culture. A string it can't parse
                // throws and returns false, while null converts to DateTime.MinValue and so
                // returns true.
                System.Convert.ToDateTime(input);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 判断传入的string是否是Int类型
        /// </summary>
        /// <param name="strText">要判断的String</param>
        public static bool IsInt32(string strText)
        {
            try
            {
                // Accepts whatever Convert.ToInt32 parses. "123" and " -7 " give true. "12.5" and
                // "3000000000", which overflows, give false. null gives true because it converts
                // to 0.
                System.Convert.ToInt32(strText);
                return true;
            }
            catch
            {
                return false;
            }
        }

    }
    #endregion
}
