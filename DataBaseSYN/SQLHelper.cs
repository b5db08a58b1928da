/*
 * Connects to the master database of a SQL Server instance on the local machine with Windows
 * authentication, and runs commands or queries there, opening a new connection for each call.
 * GetExample lists the SQL Server instances visible on the network and keeps only those whose
 * server name matches this computer's name. It saves them as a semicolon-separated list in the
 * DataBaseExample setting, and the constructor reads the first entry of that list. A helper
 * therefore only picks up a refreshed instance list if it is constructed after GetExample has
 * saved it. The keyInfo fields carry progress text and a busy flag while a refresh runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DataBaseSYN
{
    public class SQLHelper
    {
        private string connStr;
        /// <summary>
        /// The instance is taken from the argument, then from the first setting entry, then
        /// defaults to MSSQLSERVER. For example, the setting "SQLEXPRESS;MSSQLSERVER" gives Data
        /// Source ".\SQLEXPRESS", while MSSQLSERVER maps to "." for the default instance.
        /// </summary>
        public SQLHelper(string example = "")
        {
            if (string.IsNullOrEmpty(example))
                example = Properties.Settings.Default.DataBaseExample.Split(';')[0];
            if (string.IsNullOrEmpty(example))
                example = "MSSQLSERVER";
            if (example.Equals("MSSQLSERVER"))
                connStr = "Data Source=.;Initial Catalog=master;Integrated Security=SSPI";
            else
                connStr = "Data Source=.\\" + example + ";Initial Catalog=master;Integrated Security=SSPI";

        }

        /// <summary>
        /// 获取数据库实例
        /// </summary>
        public void GetExample()
        {
            // If a refresh is already flagged as running, this returns at once without waiting for
            // it or reporting anything.
            if (keyInfo.GetExample_update)
                return;
            try
            {
                keyInfo.GetExample_update = true;
                keyInfo.btnType = "刷新数据库实例";
                keyInfo.strProcess = "正在刷新数据库实例......";
                Log.Write("刷新数据库实例");
                // The list is cleared first so the loop rebuilds it from scratch instead of
                // appending to old entries.
                Properties.Settings.Default.DataBaseExample = "";

                DataTable data = System.Data.Sql.SqlDataSourceEnumerator.Instance.GetDataSources();

                string sysName = System.Environment.GetEnvironmentVariable("ComputerName");
                if (data != null && data.Rows.Count > 0)
                {
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        // Only the ServerName column is compared, as an exact, case-sensitive
                        // match against the computer name.
                        if (sysName.Equals(data.Rows[i]["ServerName"].ToString()))//只添加本机上的数据库实例
                        {
                            string tableExampleName = "";
                            // An empty InstanceName means the default instance, which is recorded
                            // as MSSQLSERVER, the name the constructor maps to ".".
                            if (string.IsNullOrEmpty(data.Rows[i]["InstanceName"].ToString()))
                                tableExampleName = "MSSQLSERVER";
                            else
                                tableExampleName = data.Rows[i]["InstanceName"].ToString();
                            // Two local instances produce, for example, "MSSQLSERVER;SQLEXPRESS".
                            if (string.IsNullOrEmpty(Properties.Settings.Default.DataBaseExample))
                                Properties.Settings.Default.DataBaseExample = tableExampleName;
                            else
                                Properties.Settings.Default.DataBaseExample += ";" + tableExampleName;
                        }
                    }

                }


                //添加默认数据库实例
                if (string.IsNullOrEmpty(Properties.Settings.Default.DataBaseExample))
                    Properties.Settings.Default.DataBaseExample = "MSSQLSERVER";
                // The list is persisted only on success, and it never ends up empty because of the
                // MSSQLSERVER fallback above.
                Properties.Settings.Default.Save();
                Log.Write("数据库实例已刷新");
                keyInfo.btnType = "";
                keyInfo.strProcess = "";
                keyInfo.GetExample_update = false;
            }
            catch (Exception)
            {
                // The busy flag is cleared so a later refresh can run, but btnType and strProcess
                // keep their in-progress text.
                keyInfo.GetExample_update = false;
                throw;
            }
        }

        /// <summary>
        /// Timeout is in seconds and defaults to 10. The result is the affected-row count from
        /// ExecuteNonQuery, which is -1 for statements such as DDL.
        /// </summary>
        public int ExecuteNoQuery(string sqlStr,int Timeout = 10,params SqlParameter[] parameters)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandTimeout = Timeout;
                        cmd.CommandText = sqlStr;
                        cmd.Parameters.AddRange(parameters);
                        int returnVal = cmd.ExecuteNonQuery();
                        cmd.Dispose();
                        conn.Dispose();
                        conn.Close();
                        return returnVal;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// This overload sets no timeout, so the command uses SqlCommand's default. The using
        /// blocks close the connection after Fill.
        /// </summary>
        public DataTable ExecuteDataTable(string sqlStr)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = sqlStr;
                        SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                        DataTable table = new DataTable();
                        adapter.Fill(table);
                        return table;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The given SqlParameter objects are attached to this command's collection, so the same
        /// instances cannot then be added to another command.
        /// </summary>
        public DataTable ExecuteDataTable(string sqlStr,params SqlParameter[] parameters)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = sqlStr;
                        cmd.Parameters.AddRange(parameters);
                        SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                        DataTable table = new DataTable();
                        adapter.Fill(table);
                        return table;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
