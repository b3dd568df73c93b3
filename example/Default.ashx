<%@ WebHandler Language="C#" Class="Default" %>

using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using DataBase;

/// <summary>
/// Adds the query string's names to the guests in one batch, then lists the count and the names.
/// </summary>
public class Default : IHttpHandler
{
    public void ProcessRequest(HttpContext context)
    {
        SqlServer db = new SqlServer("SqlServer");
        List<SqlServerPara> batch = new List<SqlServerPara>();
        foreach (string name in context.Request.QueryString.GetValues("name") ?? new string[0])
        {
            batch.Add(new SqlServerPara("INSERT INTO Guest (Name) VALUES (@Name)", new SqlParameter[] { new SqlParameter("@Name", name) }));
        }
        db.ExecuteSql(batch);
        context.Response.ContentType = "text/plain";
        context.Response.Write(db.Scalar("SELECT COUNT(1) FROM Guest") + "\n");
        foreach (DataRow row in db.DataTable("SELECT Name FROM Guest").Rows)
        {
            context.Response.Write(row["Name"] + "\n");
        }
    }

    public bool IsReusable
    {
        get { return false; }
    }
}
