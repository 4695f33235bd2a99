/*
 * Exposes a database through an ASMX web service. Each web method takes SQL text, table or view
 * names, or DataSets from the caller and runs them over one OLE DB connection and command. The
 * constructor opens these from the "dsn" app setting and Dispose closes them. Reads return
 * DataSets; the entity readers attach per-column display settings from the gridtitle table, and
 * primary-key lists from the system catalog, as ExtendedProperties. Writes either go through an
 * OleDbCommandBuilder and DataAdapter.Update, or become SQL text in a "sql" table of the shape
 * TransactionNonQueryEx runs. Incoming date columns are first rewritten as text by formatedate.
 */
namespace GeneralDataService {
    using System;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Data;
    using System.Web.Services;
    using System.ComponentModel;
    

    /// <summary>
    /// The ASMX runtime creates one service object per request. So this connection lives for a
    /// single call, and settings one method leaves on the shared command carry over only into the
    /// helpers and later steps of that same call.
    /// </summary>
    public class DataService : System.Web.Services.WebService {
        
        /// <summary>
        /// Opened once in InitializeComponent and used, directly or as SqlCommand1.Connection, by
        /// the methods below. ExecuteNonQueryEx closes and disposes it before switching to a
        /// connection of its own.
        /// </summary>
        private System.Data.OleDb.OleDbConnection SqlConnection1;
        
        /// <summary>
        /// The one command most web methods reuse. They overwrite its CommandText, CommandTimeout
        /// and sometimes CommandType in place, so a method must set each of these it depends on
        /// rather than assume the values a previous step left.
        /// </summary>
        private System.Data.OleDb.OleDbCommand SqlCommand1;
        
        private System.ComponentModel.IContainer components = null;
        
        /// <summary>
        /// Construction opens the database connection. A missing or unusable "dsn" setting
        /// therefore surfaces as an exception when the service object is created, before any web
        /// method body runs.
        /// </summary>
        public DataService() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Reads the OLE DB connection string from the "dsn" appSettings entry, opens it, and binds
        /// SqlCommand1 to it. Pivot, CreateTable and the update methods are later handed this same
        /// open connection.
        /// </summary>
        private void InitializeComponent() {
            this.SqlCommand1 = new System.Data.OleDb.OleDbCommand();
            this.SqlConnection1 = new System.Data.OleDb.OleDbConnection();
            string strSetting=System.Configuration.ConfigurationSettings.AppSettings["dsn"];                
            this.SqlConnection1.ConnectionString = strSetting;
            this.SqlConnection1.Open();
            this.SqlCommand1.Connection = this.SqlConnection1;
        }
        
        /// <summary>
        /// Closes and disposes the shared connection and command regardless of the disposing flag.
        /// Only the component container depends on it, and the base service is disposed last.
        /// </summary>
        protected override void Dispose(bool disposing) {
            this.SqlConnection1.Close();
            this.SqlConnection1.Dispose();
            this.SqlCommand1.Dispose();
            if ((disposing && (components != null))) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Runs one statement on the shared connection and returns the provider's affected-row
        /// count, which is -1 for statements that report none. SqlFitProvider runs after the text
        /// is set so that a TOP clause can be rewritten for the MSDAORA provider. The timeout is in
        /// seconds.
        /// </summary>
        [System.Web.Services.WebMethodAttribute()]
        public int ExecuteNonQuery(string sql,int timeout) {
            SqlCommand1.CommandText=sql;
            SqlFitProvider(SqlCommand1);
            SqlCommand1.CommandTimeout=timeout;
            int i=SqlCommand1.ExecuteNonQuery();
            return(i);            
        }
        
        /// <summary>
        /// Runs one statement against another catalog. It builds a copy of the "dsn" string with
        /// databasename in place of its Initial Catalog value, opens a private connection with it,
        /// and releases that connection in the finally block whether the statement succeeds or
        /// throws. The shared SqlConnection1 is closed and disposed first, so on this instance the
        /// shared connection cannot serve any later step.
        /// </summary>
        [System.Web.Services.WebMethodAttribute()]
        public int ExecuteNonQueryEx(string sql,int timeout,string databasename) {
            SqlConnection1.Close();
            SqlConnection1.Dispose();
            System.Data.OleDb.OleDbCommand Command1=new System.Data.OleDb.OleDbCommand();
            System.Data.OleDb.OleDbConnection connection1=new System.Data.OleDb.OleDbConnection();
            string oldstrSetting=System.Configuration.ConfigurationSettings.AppSettings["dsn"];
            // Example: for "Provider=P;Data Source=S;Initial Catalog=Db1;User ID=U", y points just
            // past "catalog=" and x at the next ";". The prefix ends with "Catalog=", the suffix
            // starts with ";User ID=U", and the result names databasename instead of Db1. The
            // search runs on a lowered copy, but the cuts come from the original, so its casing is
            // kept.
            int y=oldstrSetting.ToLower().IndexOf("catalog=")+8;
            int x=oldstrSetting.ToLower().IndexOf(";",y);
            // When the catalog entry is last and has no ";" after it, x becomes the string length
            // and the suffix is empty.
            if(x<0) x=oldstrSetting.Length;
            string strprefix=oldstrSetting.Substring(0,y);
            string strsufix=oldstrSetting.Substring(x);
            string strSetting=strprefix+databasename+strsufix;
            connection1.ConnectionString = strSetting;
            try{
                connection1.Open();
                Command1.Connection = connection1;
      
                Command1.CommandText=sql;
                SqlFitProvider(Command1);
                Command1.CommandTimeout=timeout;
                int i=Command1.ExecuteNonQuery();
                return(i);
            }finally{
                Command1.Dispose();
                connection1.Close();
                connection1.Dispose();
            }
        }

        /// <summary>
        /// Returns the first column of the first row as trimmed text. No row at all gives null. A
        /// SQL NULL in that cell comes back as DBNull, whose ToString is "", so the caller gets an
        /// empty string. The text is not passed through SqlFitProvider, so a TOP clause reaches
        /// every provider unchanged.
        /// </summary>
        [System.Web.Services.WebMethodAttribute()]
        public string ExecuteScalar(string sql,int timeout) {
            SqlCommand1.CommandText=sql;
            SqlCommand1.CommandTimeout=timeout;
            string returnValue;
            object result=SqlCommand1.ExecuteScalar();
            if(result!=null){
                returnValue=result.ToString().Trim();
            }else{returnValue=null;}
            return(returnValue);            
        }
        /// <summary>
        /// Runs the statements in array order inside one transaction on the shared connection.
        /// Success commits and returns "ok". The first statement that throws stops the loop and
        /// rolls back every earlier statement, and its trimmed message is returned instead of being
        /// thrown, so callers must compare the result with "ok". An empty array commits an empty
        /// transaction and returns "ok".
        /// </summary>
        [System.Web.Services.WebMethodAttribute()]
        public string TransactionNonQuery(string[] sqlgroup,int timeout) {
            string returnValue="ok";
            // The command is enlisted before any statement runs. ADO.NET refuses to execute a
            // command on a connection with a pending local transaction unless the command's
            // Transaction property names it.
            System.Data.OleDb.OleDbTransaction transaction=SqlCommand1.Connection.BeginTransaction();
            SqlCommand1.Transaction=transaction;
            try
            {
                foreach(string sql in sqlgroup){
                    SqlCommand1.CommandText=sql;
                    SqlCommand1.CommandTimeout=timeout;
                    SqlCommand1.ExecuteNonQuery();
                }
                transaction.Commit();
            }
            catch(System.Exception exc)
            {
                transaction.Rollback();
                returnValue=exc.Message.Trim();
            }
            finally
            {
            }
            return(returnValue);            
        }
        /// <summary>
        /// Follows the same transaction and return rules as TransactionNonQuery, but the statements
        /// come in row order from the "sql" column of the table named "sql". That is the shape of
        /// the "sql" table returned by UpdateEntitySql and UpdateMutipleEntitySql, so their
        /// statements can be passed here to run as one unit. A DataSet without that table throws
        /// inside the try, so that call returns the exception message after a rollback.
        /// </summary>
        [System.Web.Services.WebMethodAttribute()]
        public string TransactionNonQueryEx(DataSet sql,int timeout) {
            string returnValue="ok";
            System.Data.OleDb.OleDbTransaction transaction=SqlCommand1.Connection.BeginTransaction();
            SqlCommand1.Transaction=transaction;
            try
            {
                foreach (System.Data.DataRow dr in sql.Tables["sql"].Rows){
                    SqlCommand1.CommandText=dr["sql"].ToString();
                    SqlCommand1.CommandTimeout=timeout;
                    SqlCommand1.ExecuteNonQuery();
                }
                transaction.Commit();
            }
            catch(System.Exception exc)
            {
                transaction.Rollback();
                returnValue=exc.Message.Trim();
            }
            finally
            {
            }
            return(returnValue);            
        }

        
        /// <summary>
        /// Fills a new DataSet from arbitrary SQL after the MSDAORA TOP rewrite. The adapter names
        /// the result tables "Table", "Table1" and so on, one per result set the batch returns.
        /// </summary>
        [System.Web.Services.WebMethodAttribute()]
        public DataSet ExecuteQuery(string sql,int timeout) {
            DataSet resultset=new DataSet();
            SqlCommand1.CommandText=sql;
            SqlFitProvider(SqlCommand1);
            SqlCommand1.CommandTimeout=timeout;
            System.Data.OleDb.OleDbDataAdapter DataAdapter1=new System.Data.OleDb.OleDbDataAdapter(SqlCommand1);
            DataAdapter1.Fill(resultset);
            return resultset;
        }
 
            
        /// <summary>
        /// Turns the rows of tablename into a cross-tab through Pivot and returns it in a new
        /// DataSet. The first column, col0, keeps its name. Every later column, one per distinct
        /// col1 value, is renamed "col1", "col2" and so on in order, and its original name is kept
        /// in the column's "title" extended property, which GetProperty reads. Example: pivoted
        /// columns id, A, B become id, col1 (title A), col2 (title B).
        /// </summary>
        [System.Web.Services.WebMethodAttribute()]
        public DataSet Data1to2(string col0 , string col1, string col2, string tablename,bool defaultflag) {
            DataSet dsret = new DataSet();
            System.Data.DataTable myTable;
            System.Data.OleDb.OleDbConnection cn=this.SqlConnection1;
            myTable=Pivot(col0,col1,col2,tablename,cn,defaultflag);
            for(int i=1;i<myTable.Columns.Count;i++)
            {
                myTable.Columns[i].ExtendedProperties["title"]=myTable.Columns[i].ColumnName;
                myTable.Columns[i].ColumnName="col"+i.ToString();
            }
            dsret.Tables.Add(myTable);
            return dsret;
        }


        /// <summary>
        /// Copies the named DataTable from the caller's DataSet into a new database table through
        /// CreateTable and returns the name used. An unknown tablename makes the lookup return
        /// null, and CreateTable then throws on that null table.
        /// </summary>
        [System.Web.Services.WebMethodAttribute()]
        public string DataTable2Table(DataSet DataSet1,string tablename) {
            string returnvalue;
            System.Data.DataTable myTable=DataSet1.Tables[tablename];
            System.Data.OleDb.OleDbConnection cn=this.SqlConnection1;
            returnvalue=CreateTable(cn,myTable);
            return returnvalue;
        }

        /// <summary>
        /// FillSchema runs the select for its schema before Fill loads the rows. Where is appended
        /// after one space exactly as given, so it must carry its own WHERE keyword or other
        /// clause; an empty string leaves only a trailing space.
        /// </summary>
        [System.Web.Services.WebMethodAttribute()]
        public DataSet GetEntityWhereWithSchema(string EntityName,int TimeOut,string Where) {
            DataSet resultset=new DataSet();
            SqlCommand1.CommandText= "select * from " + EntityName + " " + Where;
            SqlCommand1.CommandTimeout=TimeOut;
            System.Data.OleDb.OleDbDataAdapter DataAdapter1=new System.Data.OleDb.OleDbDataAdapter(SqlCommand1);
            DataAdapter1.FillSchema(resultset,System.Data.SchemaType.Mapped);
            DataAdapter1.Fill(resultset,EntityName);
            DataAdapter1.Dispose();
            return resultset;
        }        


        /// <summary>
        /// Returns every row of EntityName in a DataSet table of that name. The name is placed in
        /// the SQL as written, so any object a plain select accepts can be read this way. No TOP
        /// rewrite is applied.
        /// </summary>
        [System.Web.Services.WebMethodAttribute()]
        public DataSet GetEntity(string EntityName,int TimeOut) {
            DataSet resultset=new DataSet();
            SqlCommand1.CommandText="select * from " + EntityName;
            SqlCommand1.CommandTimeout=TimeOut;
            System.Data.OleDb.OleDbDataAdapter DataAdapter1=new System.Data.OleDb.OleDbDataAdapter(SqlCommand1);
            DataAdapter1.Fill(resultset,EntityName);
            DataAdapter1.Dispose();
            return resultset;
        }
        /// <summary>
        /// Works like GetEntity with Where appended after a space. For example, EntityName "Orders"
        /// and Where "where qty&gt;5" produce "select * from Orders where qty&gt;5".
        /// </summary>
        [System.Web.Services.WebMethodAttribute()]
        public DataSet GetEntityWhere(string EntityName,int TimeOut,string Where) {
            DataSet resultset=new DataSet();
            SqlCommand1.CommandText="select * from " + EntityName + " " + Where;
            SqlCommand1.CommandTimeout=TimeOut;
            System.Data.OleDb.OleDbDataAdapter DataAdapter1=new System.Data.OleDb.OleDbDataAdapter(SqlCommand1);
            DataAdapter1.Fill(resultset,EntityName);
            DataAdapter1.Dispose();
            return resultset;
        }
        
        /// <summary>
        /// Reads a table, view or stored procedure named EntityName and decorates its columns with
        /// display settings. The sysobjects xtype picks the path. "P" runs EntityName as a
        /// procedure with no parameters. Anything else, including a name not found, selects all
        /// rows, and DealTable then adds the primary-key list as the table's "keys" property.
        /// Finally, every gridtitle row for this name and lang whose columnname matches a result
        /// column copies its non-empty fields into that column's extended properties.
        /// </summary>
        [System.Web.Services.WebMethodAttribute()]
        public DataSet GetEntityEx(string EntityName,int TimeOut,string lang) {
            DataSet resultset=new DataSet();
            DataTable gridrs=new DataTable();
            SqlCommand1.CommandText="select xtype from sysobjects where name='" + escapevalue(EntityName) +"'" ;
            // For an unknown name ExecuteScalar returns null, and Convert.ToString turns that into
            // "", which falls to the select branch. The Trim lets a padded xtype value still
            // compare equal to "P".
            if(System.Convert.ToString(SqlCommand1.ExecuteScalar()).Trim()=="P"){
                SqlCommand1.CommandType=System.Data.CommandType.StoredProcedure;
                SqlCommand1.CommandText=EntityName;
                }else{
                SqlCommand1.CommandText="select * from " + EntityName;
            }
            SqlCommand1.CommandTimeout=TimeOut;

            System.Data.OleDb.OleDbDataAdapter DataAdapter1=new System.Data.OleDb.OleDbDataAdapter(SqlCommand1);
            // Only the select path gets a "keys" list, because DealTable looks the name up among
            // the catalog's tables and views.
            if(SqlCommand1.CommandType!=System.Data.CommandType.StoredProcedure){
                DataAdapter1.Fill(resultset,EntityName);
                DealTable(resultset,EntityName);
            }else{
                DataAdapter1.Fill(resultset,EntityName);
            }
            // The shared command must go back to Text here. The procedure path left it as
            // StoredProcedure, and the gridtitle select below would otherwise be sent as a
            // procedure name. The timeout is not reset, so after DealTable this select runs with
            // the 1000 seconds DealTable set.
            SqlCommand1.CommandType=System.Data.CommandType.Text;
            SqlCommand1.CommandText="select * from gridtitle where tablename='" + escapevalue(EntityName) + "' and lang='" + escapevalue(lang) + "'";
            DataAdapter1.SelectCommand = SqlCommand1;
            DataAdapter1.Fill(gridrs);
            // A gridtitle row is skipped when its trimmed columnname is absent from the result; an
            // empty or null columnname reads as "" and also finds no column. Each field after that
            // is copied only when its text is non-empty, and DBNull reads as "", so null fields
            // add nothing. Values are trimmed, and SetProperty replaces any value already stored
            // under the same key.
            foreach(System.Data.DataRow dr in gridrs.Rows){
                if(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()]==null) continue;
                if(dr["columnname"].ToString()!="")
                 SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"columnname",dr["columnname"].ToString().Trim());
                if(dr["title"].ToString()!="")
                 SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"title",dr["title"].ToString().Trim());
                if(dr["titlelength"].ToString()!="")
                 SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"titlelength",dr["titlelength"].ToString().Trim());
                if(dr["columnlength"].ToString()!="")
                 SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"columnlength",dr["columnlength"].ToString().Trim());
                if(dr["valuedfromtable"].ToString()!="")
                 SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"valuedfromtable",dr["valuedfromtable"].ToString().Trim());
                if(dr["valuedfromcolumn"].ToString()!="")
                 SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"valuedfromcolumn",dr["valuedfromcolumn"].ToString().Trim());
                if(dr["valuedfromshowcolumn"].ToString()!="")
                 SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"valuedfromshowcolumn",dr["valuedfromshowcolumn"].ToString().Trim());
                if(dr["dependcolumn"].ToString()!="")
                 SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"dependcolumn",dr["dependcolumn"].ToString().Trim());
                if(dr["valueddependcolumn"].ToString()!="")
                 SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"valueddependcolumn",dr["valueddependcolumn"].ToString().Trim());
                if(dr["fromcondition"].ToString()!="")
                 SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"fromcondition",dr["fromcondition"].ToString().Trim());
                if(dr["expression"].ToString()!="")
                 SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"expression",dr["expression"].ToString().Trim());
                if(dr["maxvalue"].ToString()!="")
                 SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"maxvalue",dr["maxvalue"].ToString().Trim());
                if(dr["minvalue"].ToString()!="")
                 SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"minvalue",dr["minvalue"].ToString().Trim());
                if(dr["inqsql"].ToString()!="")
                 SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"inqsql",dr["inqsql"].ToString().Trim());
                if(dr["textlength"].ToString()!="")
                 SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"textlength",dr["textlength"].ToString().Trim());
                if(dr["labellength"].ToString()!="")
                 SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"labellength",dr["labellength"].ToString().Trim());
                if(dr["scale"].ToString()!="")
                 SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"scale",dr["scale"].ToString().Trim());
                if(dr["isurl"].ToString()!="")
                 SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"isurl",dr["isurl"].ToString().Trim());
                if(dr["tooltip"].ToString()!="")
                 SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"tooltip",dr["tooltip"].ToString().Trim());
            }
            DataAdapter1.Dispose();
            return resultset;
        }

        /// <summary>
        /// Stores the primary-key column names of EntityName, each followed by a comma (for example
        /// "id,line,"), as the "keys" extended property of the DataSet's EntityName table. For a
        /// base table the names come straight from the catalog. For a view, only a schema-bound
        /// view is analysed: its base tables' key columns are matched against the view's select
        /// list and reported under the view's own column names. It overwrites the shared command's
        /// text and timeout.
        /// </summary>
        private void DealTable(DataSet DataSet1,string EntityName){
            SqlCommand1.CommandTimeout=1000;
            SqlCommand1.Connection=SqlConnection1;
            // Counts views with this name. "0" means EntityName is not a view, which takes the
            // base-table branch.
            SqlCommand1.CommandText="select count(*) from sysobjects where type='V' and name='" + escapevalue(EntityName) + "'";
            string viewflag=SqlCommand1.ExecuteScalar().ToString().Trim();
            if(viewflag=="0"){
                // Joins the index tables to syscolumns to list the columns of the index on user
                // table EntityName whose name is also a primary-key constraint object (xtype
                // 'PK'). Each returned row is one key column.
                SqlCommand1.CommandText =

    @"select c.name from sysindexes i join sysindexkeys k on i.id = k.id and i.indid = k.indid join sysobjects o on i.id = o.id join syscolumns c on i.id=c.id and k.colid = c.colid where o.xtype = 'U' and exists(select 1 from sysobjects where xtype = 'PK' and name = i.name) and o.name='" + escapevalue(EntityName) + "'"; 
                System.Data.OleDb.OleDbDataReader DataReader;
                DataReader=SqlCommand1.ExecuteReader();
                string keys="";
                // Builds the comma-terminated list in the reader's row order. A table without a
                // primary key yields "", which is still stored.
                while(DataReader.Read()){
                    keys+=DataReader.GetString(0)+",";
                }
                DataReader.Close();                
                // ExtendedProperties.Add throws if "keys" already exists. Both callers pass a
                // DataSet they have just created and filled, so the property is added once.
                DataSet1.Tables[EntityName].ExtendedProperties.Add("keys",keys);
            }else{
                SqlCommand1.CommandText="select text from syscomments where id in (select id from sysobjects where name='" + escapevalue(EntityName) +"' and xtype='V')"; 
                string viewsource=SqlCommand1.ExecuteScalar().ToString();
                if (viewsource.ToUpper().IndexOf("SCHEMABINDING")>0){
                    // strProps is the original-case text between the first SELECT and the first
                    // FROM, found on an upper-cased copy; that is the view's select list. For
                    // "CREATE VIEW v WITH SCHEMABINDING AS SELECT dbo.T.id AS Tid, dbo.T.qty FROM
                    // dbo.T" it is " dbo.T.id AS Tid, dbo.T.qty ".
                    int firstindex=viewsource.ToUpper().IndexOf("SELECT")+6;
                    int lastindex=viewsource.ToUpper().IndexOf("FROM");
                    string strProps=viewsource.Substring(firstindex,lastindex-firstindex);
                    string keys="";
                    // Counts the distinct objects the view depends on, grouped by depid in
                    // sysdepends. More than one base table means key columns must be matched with
                    // their table prefix.
                    SqlCommand1.CommandText="select count(*) from sysobjects where id in (select depid from sysdepends where id in (select id from sysobjects where name='" + escapevalue(EntityName) +"' and xtype='V') group by depid)"; 
                    viewflag=SqlCommand1.ExecuteScalar().ToString();
                    if(System.Convert.ToInt16(viewflag)>1){
                        // Lists the base tables' key columns as "table.column", so a view item
                        // written "dbo.Orders.id" still contains the match "Orders.id".
                        SqlCommand1.CommandText =
 
    @"select o.name+'.'+c.name as name from sysindexes i join sysindexkeys k on i.id = k.id and i.indid = k.indid join sysobjects o on i.id = o.id join syscolumns c on i.id=c.id and k.colid = c.colid where o.xtype = 'U' and exists(select 1 from sysobjects where xtype = 'PK' and name = i.name) and o.name in (select name from sysobjects where id in (select depid from sysdepends where id in (select id from sysobjects where name='" + escapevalue(EntityName) +"' and xtype='V') group by depid))";  
                        System.Data.OleDb.OleDbDataReader DataReader;
                        DataReader=SqlCommand1.ExecuteReader();
                        while(DataReader.Read()){                            
                            // A key counts only when it is found past index 0 and is followed by a
                            // whitespace character or a comma, so "Orders.id" is not taken from
                            // "Orders.idx". The item then runs to the next comma, or to one
                            // character before the end of strProps when it is the last item. Only
                            // the first occurrence of each key name is examined.
                            if(strProps.IndexOf(DataReader.GetString(0).Trim())>0){
                                int i=strProps.IndexOf(DataReader.GetString(0).Trim());
                                int j=DataReader.GetString(0).Trim().Length;
                                string Nextchar=strProps.Substring(i+j,1).Trim();
                                if(Nextchar==""||Nextchar==","){
                                    int firstindexs=strProps.IndexOf(DataReader.GetString(0).Trim());
                                    int lastindexs=0;                                        
                                    if(strProps.IndexOf(",",firstindexs)<0){
                                        lastindexs=strProps.Length-1;                                        
                                    }else{
                                        lastindexs=strProps.IndexOf(",",firstindexs);                                        
                                    }
                                    string strvalue=strProps.Substring(firstindexs,lastindexs-firstindexs);
                                    string replacename;
                                    // With an alias, the key is reported under the alias:
                                    // "Orders.id AS OrderId" adds "OrderId,". Without one, the
                                    // part after the dot is used, so "Orders.id" adds "id,".
                                    if(strvalue.ToUpper().IndexOf(" AS ")>0){
                                        replacename=strvalue.Substring(strvalue.ToUpper().IndexOf(" AS ")+4).Trim();                                        
                                        keys+=replacename+",";
                                    }else{
                                        int z=DataReader.GetString(0).Trim().IndexOf(".");
                                        replacename=DataReader.GetString(0).Trim().Substring(z+1);                                        
                                        keys+=replacename+",";
                                    }
                                }
                            }
                        } 
                        DataReader.Close();     
                
                    }else{
                        // With a single base table the catalog returns bare column names, so the
                        // same matching runs on "id" rather than "T.id". In the no-alias case
                        // IndexOf(".") is -1, and Substring(0) keeps the whole name.
                        SqlCommand1.CommandText = 
    @"select c.name as name from sysindexes i join sysindexkeys k on i.id = k.id and i.indid = k.indid join sysobjects o on i.id = o.id join syscolumns c on i.id=c.id and k.colid = c.colid where o.xtype = 'U' and exists(select 1 from sysobjects where xtype = 'PK' and name = i.name) and o.name in (select name from sysobjects where id in (select depid from sysdepends where id in (select id from sysobjects where name='" + escapevalue(EntityName) +"' and xtype='V') group by depid))";   
                        System.Data.OleDb.OleDbDataReader DataReader;
                        DataReader=SqlCommand1.ExecuteReader();
                        while(DataReader.Read()){                            
                            if(strProps.IndexOf(DataReader.GetString(0).Trim())>0){
                                int i=strProps.IndexOf(DataReader.GetString(0).Trim());
                                int j=DataReader.GetString(0).Trim().Length;
                                string Nextchar=strProps.Substring(i+j,1).Trim();
                                if(Nextchar==""||Nextchar==","){
                                    int firstindexs=strProps.IndexOf(DataReader.GetString(0).Trim());
                                    int lastindexs=0;                                        
                                    if(strProps.IndexOf(",",firstindexs)<0){
                                        lastindexs=strProps.Length-1;                                        
                                    }else{
                                        lastindexs=strProps.IndexOf(",",firstindexs);                                        
                                    }
                                    string strvalue=strProps.Substring(firstindexs,lastindexs-firstindexs);
                                    string replacename;
                                    if(strvalue.ToUpper().IndexOf(" AS ")>0){
                                        replacename=strvalue.Substring(strvalue.ToUpper().IndexOf(" AS ")+4).Trim();                                        
                                        keys+=replacename+",";
                                    }else{
                                        int z=DataReader.GetString(0).Trim().IndexOf(".");
                                        replacename=DataReader.GetString(0).Trim().Substring(z+1);                                        
                                        keys+=replacename+",";
                                    }
                                }
                            }
                        } 
                        DataReader.Close();     
                }
                // Reached only for schema-bound views. A view without SCHEMABINDING leaves the
                // table with no "keys" property at all, unlike a keyless base table, which gets
                // "".
                DataSet1.Tables[EntityName].ExtendedProperties.Add("keys",keys);
            }
        }
        }
        /// <summary>
        /// Works like GetEntityEx but takes a caller-supplied Where. For a table or view, Where is
        /// appended to the select as written. A procedure's call cannot carry it, so the
        /// procedure's full result is filtered in memory instead. The gridtitle settings are then
        /// applied with no up-front column check: each row runs inside a try.
        /// </summary>
        [System.Web.Services.WebMethodAttribute()]
        public DataSet GetEntityExWhere(string EntityName,int TimeOut,string lang,string Where) {
            DataSet resultset=new DataSet();
            DataTable gridrs=new DataTable();
            SqlCommand1.CommandText="select xtype from sysobjects where name='" + escapevalue(EntityName) +"'" ;
            if(System.Convert.ToString(SqlCommand1.ExecuteScalar()).Trim()=="P"){
                SqlCommand1.CommandType=System.Data.CommandType.StoredProcedure;
                SqlCommand1.CommandText=EntityName;
                }else{
                SqlCommand1.CommandText="select * from " + EntityName + " " + Where;
            }
            SqlCommand1.CommandTimeout=TimeOut;

            System.Data.OleDb.OleDbDataAdapter DataAdapter1=new System.Data.OleDb.OleDbDataAdapter(SqlCommand1);
            if(SqlCommand1.CommandType!=System.Data.CommandType.StoredProcedure){
                DataAdapter1.Fill(resultset,EntityName);
                DealTable(resultset,EntityName);
            }else{
                DataAdapter1.Fill(resultset,EntityName);
                if(Where!=null && Where!=""){
                    // Turns the clause into a DataView row filter. The text is lowered and every
                    // occurrence of "where" is removed, so "WHERE qty > 5" becomes " qty > 5".
                    // OriginalRows after Fill covers every loaded row. ToTable copies the matches
                    // into a new table, renamed to EntityName so that Merge lands its rows in the
                    // just-cleared table of that name.
                    string strWhere=Where.ToLower().Replace("where","");
                    DataView dv=new DataView(resultset.Tables[EntityName],strWhere,null,DataViewRowState.OriginalRows);
                    System.Data.DataTable newentity=dv.ToTable();
                    newentity.TableName=EntityName;
                    resultset.Clear();
                    resultset.Merge(newentity);
                }
            }
            SqlCommand1.CommandType=System.Data.CommandType.Text;
            SqlCommand1.CommandText="select * from gridtitle where tablename='" + escapevalue(EntityName) + "' and lang='" + escapevalue(lang) + "'";
            DataAdapter1.SelectCommand = SqlCommand1;
            DataAdapter1.Fill(gridrs);
            foreach(System.Data.DataRow dr in gridrs.Rows){
                // If a lookup fails, for example a columnname missing from the result hands
                // SetProperty a null column, the catch abandons the rest of that gridtitle row.
                // Properties already set for that row stay in place.
                try{
                    if(dr["columnname"].ToString()!="")
                     SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"columnname",dr["columnname"].ToString().Trim());
                    if(dr["title"].ToString()!="")
                     SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"title",dr["title"].ToString().Trim());
                    if(dr["titlelength"].ToString()!="")
                     SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"titlelength",dr["titlelength"].ToString().Trim());
                    if(dr["columnlength"].ToString()!="")
                     SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"columnlength",dr["columnlength"].ToString().Trim());
                    if(dr["valuedfromtable"].ToString()!="")
                     SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"valuedfromtable",dr["valuedfromtable"].ToString().Trim());
                    if(dr["valuedfromcolumn"].ToString()!="")
                     SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"valuedfromcolumn",dr["valuedfromcolumn"].ToString().Trim());
                    if(dr["valuedfromshowcolumn"].ToString()!="")
                     SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"valuedfromshowcolumn",dr["valuedfromshowcolumn"].ToString().Trim());
                    if(dr["dependcolumn"].ToString()!="")
                     SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"dependcolumn",dr["dependcolumn"].ToString().Trim());
                    if(dr["valueddependcolumn"].ToString()!="")
                     SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"valueddependcolumn",dr["valueddependcolumn"].ToString().Trim());
                    if(dr["fromcondition"].ToString()!="")
                     SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"fromcondition",dr["fromcondition"].ToString().Trim());
                    if(dr["expression"].ToString()!="")
                     SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"expression",dr["expression"].ToString().Trim());
                    if(dr["maxvalue"].ToString()!="")
                     SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"maxvalue",dr["maxvalue"].ToString().Trim());
                    if(dr["minvalue"].ToString()!="")
                     SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"minvalue",dr["minvalue"].ToString().Trim());
                    if(dr["inqsql"].ToString()!="")
                     SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"inqsql",dr["inqsql"].ToString().Trim());
                    if(dr["textlength"].ToString()!="")
                     SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"textlength",dr["textlength"].ToString().Trim());
                    if(dr["labellength"].ToString()!="")
                     SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"labellength",dr["labellength"].ToString().Trim());
                    if(dr["scale"].ToString()!="")
                     SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"scale",dr["scale"].ToString().Trim());
                    if(dr["isurl"].ToString()!="")
                     SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"isurl",dr["isurl"].ToString().Trim());
                    if(dr["tooltip"].ToString()!="")
                     SetProperty(resultset.Tables[EntityName].Columns[dr["columnname"].ToString().Trim()],"tooltip",dr["tooltip"].ToString().Trim());
                }catch{
                }
            }
            DataAdapter1.Dispose();
            return resultset;
        }
        
        
        /// <summary>
        /// Writes the pending changes of the caller's table named EntityName back to the database
        /// table of that name through an OleDbCommandBuilder over "select * from EntityName".
        /// Return codes: 0 when no DataSet is given, -1 when the builder cannot be created, -2 when
        /// Update throws, -3 when no row was written yet some row still carries a change, and 1
        /// otherwise. The DataSet sent to Update is formatedate's converted copy.
        /// </summary>
        [System.Web.Services.WebMethodAttribute()]
        public int UpdateEntity(DataSet EntityChanges,string EntityName,int TimeOut) {
            if (EntityChanges!=null) { 
                EntityChanges=formatedate(EntityChanges);
                SqlCommand1.CommandText="select * from " + EntityName ;   
                System.Data.OleDb.OleDbDataAdapter DataAdapter1=new System.Data.OleDb.OleDbDataAdapter(SqlCommand1);
                System.Data.OleDb.OleDbCommandBuilder rowbuilder;
                try{
                    rowbuilder = new System.Data.OleDb.OleDbCommandBuilder(DataAdapter1);                
                }catch{
                    return -1;
                }
                // GetUpdateCommand makes the builder generate its UPDATE now so the timeout can be
                // set on it. Generation needs key information from the select, and this call sits
                // outside both try blocks, so a keyless table reaches the caller as an exception
                // rather than a code.
                rowbuilder.GetUpdateCommand().CommandTimeout=TimeOut;
                int recordcount;
                try{
                    // Update looks up the DataSet table by the source-table name, so the caller's
                    // table must be named EntityName. Each changed row is sent as one statement
                    // chosen by its RowState.
                    recordcount=DataAdapter1.Update(EntityChanges,EntityName);
                }catch{
                    return -2;                    
                }
                // Update accepts each row it writes, so a change still pending after a count of
                // zero or less is reported as -3.
                if(recordcount<=0&&CheckChange(EntityChanges,EntityName)) return -3;  
                
                DataAdapter1.Dispose();
                rowbuilder.Dispose();
                return 1;
            }else{
                return 0;
            }
        }
        /// <summary>
        /// Returns true as soon as one row is in any state other than Unchanged, that is Added,
        /// Modified, Deleted or Detached. An empty table gives false. A missing table makes the
        /// lookup return null, and the loop then throws.
        /// </summary>
        private bool CheckChange(DataSet dataset,string tablename){
            foreach(System.Data.DataRow dr in dataset.Tables[tablename].Rows){
                if(dr.RowState.ToString()!="Unchanged") return true;
            }
            return false;
        }

        /// <summary>
        /// Reports whether EntityName is a view whose definition text in syscomments contains
        /// SCHEMABINDING past index 0. A name that is not a view yields a null scalar, which
        /// Convert.ToString turns into "", so the answer is false. UpdateMutipleEntitySql uses this
        /// as its entry check.
        /// </summary>
        private bool CheckViewState(string EntityName){
            System.Data.OleDb.OleDbCommand cmdTmp=new System.Data.OleDb.OleDbCommand();
            System.Data.OleDb.OleDbConnection cn=this.SqlConnection1;
            SqlCommand1.CommandText="select count(*) from sysobjects where id in (select depid from sysdepends where id in (select id from sysobjects where name='" + escapevalue(EntityName.Trim()) +"' and xtype='V') group by depid)"; 
            SqlCommand1.Connection=cn;
            cmdTmp.CommandText="select text from syscomments where id in (select id from sysobjects where name='" + escapevalue(EntityName.Trim()) +"' and xtype='V')"; 
            cmdTmp.Connection=cn;
            string viewsource=System.Convert.ToString(cmdTmp.ExecuteScalar());
            if (viewsource.ToUpper().IndexOf("SCHEMABINDING")>0){
                return true;
            }else{
                return false;
            }
        }


        /// <summary>
        /// Writes changes made through a view back to the view's base tables, one table at a time.
        /// For each base table it copies the incoming DataSet, strips the columns belonging to
        /// other tables, renames aliased columns back to their base names, and builds a select of
        /// the remaining columns. It runs an Update only when every primary-key column of that
        /// table is present. Return codes match UpdateEntity; earlier tables' writes are not undone
        /// when a later one fails.
        /// </summary>
        [System.Web.Services.WebMethodAttribute()]
        public int UpdateMutipleEntity(DataSet EntityChanges,string EntityName,int TimeOut,string HeadString,string parentrelationcolumn,string childrelationcolumn) {
            if (EntityChanges!=null) { 
                EntityChanges=formatedate(EntityChanges);
                System.Data.OleDb.OleDbCommand cmdTmp=new System.Data.OleDb.OleDbCommand();
                System.Data.OleDb.OleDbCommand cmd=new System.Data.OleDb.OleDbCommand();
                System.Data.OleDb.OleDbConnection cn=this.SqlConnection1;
                // Lists the objects the view depends on. Each row's name is a base table to
                // process, in the order the catalog returns them.
                SqlCommand1.CommandText="select name,id from sysobjects where id in (select depid from sysdepends where id in (select id from sysobjects where name='" + escapevalue(EntityName.Trim()) +"' and xtype='V') group by depid)";
                SqlCommand1.Connection=cn;
                System.Data.OleDb.OleDbDataAdapter DataAdapter1=new System.Data.OleDb.OleDbDataAdapter(SqlCommand1);
                System.Data.DataTable DataTable1=new System.Data.DataTable();
                DataAdapter1.Fill(DataTable1);
                foreach(System.Data.DataRow dr in DataTable1.Rows){
                    cmdTmp.CommandText="select text from syscomments where id in (select id from sysobjects where name='" + escapevalue(EntityName.Trim()) +"' and xtype='V')"; 
                    cmdTmp.Connection=cn;
                    string viewsource=(string)cmdTmp.ExecuteScalar();
                    DataSet tmpds=EntityChanges.Copy();
                    // strProps is the select list between SELECT and FROM, also excluding the
                    // character just before FROM.
                    int firstindex=viewsource.ToUpper().IndexOf("SELECT")+6;
                    int lastindex=viewsource.ToUpper().IndexOf("FROM")-1;
                    string strProps=viewsource.Substring(firstindex,lastindex-firstindex);
                    bool Lastone=false;
                    int tmpnexti=0;
                    int nexti=0;
                    cmd.CommandText="select  ";
                    // Walks the select list item by item on commas. tmpnexti marks the start of
                    // the current item, and the item with no further comma ends the loop.
                    // relationcolumn is parentrelationcolumn when HeadString equals EntityName and
                    // childrelationcolumn otherwise.
                    do{
                        nexti=strProps.IndexOf(",",tmpnexti);
                        string TmpItem;
                        if(nexti<0){
                            TmpItem=strProps.Substring(tmpnexti);
                            Lastone=true;                            
                        }else{
                            TmpItem=strProps.Substring(tmpnexti,nexti-tmpnexti);
                            tmpnexti=nexti+1;
                        }
                        string relationcolumn;
                        if(HeadString.Trim()==EntityName.Trim()){
                            relationcolumn=parentrelationcolumn.Trim();
                        }else{
                            relationcolumn=childrelationcolumn.Trim();
                        }
                        // An item is foreign to this base table when it lacks "dbo.<table>."
                        // (compared in lower case) and its last name part is not the relation
                        // column. Its column, or its alias when "AS " follows, is removed from the
                        // copy so the builder never writes it. Example for base table Head with
                        // select list " dbo.Head.id, dbo.Head.name AS hname, dbo.Line.qty": qty is
                        // removed, while id and name are kept.
                        if(TmpItem.ToLower().IndexOf("dbo."+dr["name"].ToString().Trim().ToLower()+".")<0&&TmpItem.Substring(TmpItem.LastIndexOf(".")+1).ToLower()!=relationcolumn.ToLower())
                        {
                            string Columnname=TmpItem.Substring(TmpItem.LastIndexOf(".")+1);
                            if(Columnname.ToUpper().IndexOf("AS ")>0){
                                Columnname=TmpItem.Substring(TmpItem.ToUpper().IndexOf("AS ")+3).Trim();                                 
                            }else{
                                Columnname=Columnname.Trim();
                            }
                            // Columns.Remove throws ArgumentException when the incoming table has
                            // no such column. The DataSet must therefore carry every plain column
                            // the view lists.
                            tmpds.Tables[EntityName].Columns.Remove(Columnname);                            
                        }else{
                            // Items containing any of * / + - ( ) are expressions and add nothing
                            // to the select. In the example, "dbo.Head.name AS hname" gives the
                            // alias hname. end is the length of the text from just past the last
                            // dot to the space before AS, so newcolumn is "name". The copy's hname
                            // column is renamed name, matching the base table's column.
                            char[] a={'*','/','+','-','(',')'};
                            string Columnname=TmpItem.Substring(TmpItem.LastIndexOf(".")+1);
                            if(TmpItem.IndexOfAny(a)==-1){ 
                                if(Columnname.ToUpper().IndexOf("AS ")>0){
                                    Columnname=TmpItem.Substring(TmpItem.ToUpper().IndexOf("AS ")+3).Trim();
                                    int end=TmpItem.ToUpper().IndexOf("AS ")-(TmpItem.LastIndexOf(".")+1)-1;
                                    string newcolumn=TmpItem.Substring(TmpItem.LastIndexOf(".")+1,end).Trim();
                                    tmpds.Tables[EntityName].Columns[Columnname].ColumnName=newcolumn;                      
                                    Columnname=tmpds.Tables[EntityName].Columns[newcolumn].ColumnName;
                                }else{
                                    Columnname=Columnname.Trim();
                                }
                            }else{
                                Columnname=null;
                            }
                            if(Columnname!=null){
                                cmd.CommandText=cmd.CommandText+Columnname+",";
                            }
                        }
                    }while(!Lastone);
                    // Drops the trailing comma so the select list ends cleanly before " from" is
                    // appended.
                    if(cmd.CommandText.LastIndexOf(",")==cmd.CommandText.Length-1){
                        cmd.CommandText=cmd.CommandText.Substring(0,cmd.CommandText.Length-1);
                    }
                    // Renames the copy's table to the base table's name, so CheckPrimaryKeys and
                    // Update address it under that name.
                    tmpds.Tables[EntityName].TableName=dr["name"].ToString().Trim();

                    System.Data.DataTable DataTable2=new System.Data.DataTable();
                    System.Data.OleDb.OleDbDataAdapter sDataAdapter=new System.Data.OleDb.OleDbDataAdapter();
                    // A "top 0" select with AddWithKey fetches no rows but loads the base table's
                    // schema, including its primary key, into DataTable2.
                    System.Data.OleDb.OleDbCommand sSelectCommand = new System.Data.OleDb.OleDbCommand( "select top 0 * from " + dr["name"].ToString().Trim(), cn );
                    sDataAdapter.SelectCommand = sSelectCommand;
                    sDataAdapter.MissingSchemaAction = System.Data.MissingSchemaAction.AddWithKey;
                    sDataAdapter.Fill(DataTable2);
                    
                    // Writes happen only when every primary-key column of the base table survived
                    // the stripping. Otherwise the table is skipped without changing the return
                    // code.
                    if(CheckPrimaryKeys(DataTable2,tmpds.Tables[dr["name"].ToString().Trim()])){
                        cmd.CommandText=cmd.CommandText+" from";
                        cmd.CommandText=cmd.CommandText+" "+dr["name"].ToString().Trim();
                        cmd.Connection=cn;
                        // DataAdapter1 is replaced by an adapter over the built select, so the
                        // builder derives its statements from this base table's kept columns only.
                        DataAdapter1=new System.Data.OleDb.OleDbDataAdapter(cmd);
                        System.Data.OleDb.OleDbCommandBuilder rowbuilder;
                        try{
                            rowbuilder = new System.Data.OleDb.OleDbCommandBuilder(DataAdapter1);                
                        }catch{
                            return -1;
                        }                    
                        rowbuilder.GetUpdateCommand().CommandTimeout=TimeOut;
                        int recordcount;
                        try{
                            recordcount=DataAdapter1.Update(tmpds,dr["name"].ToString().Trim());
                        }catch{
                            return -2;                    
                        }
                        if(recordcount<=0&&CheckChange(tmpds,dr["name"].ToString().Trim())) return -3;  
                        DataAdapter1.Dispose();
                        rowbuilder.Dispose();
                    }
                }
                // Returns 1 after all base tables, including when some were skipped by the key
                // check or the view lists no dependencies.
                return 1;
            }else{
                return 0;
            }
        }



        /// <summary>
        /// Generates, without running it, the SQL that would apply the caller's changes to
        /// EntityName. The result always has a "ret" table with one Int16 row. 1 comes with a "sql"
        /// table holding one statement per Added, Modified or Deleted row, in row order. 0 means no
        /// DataSet was given. -1 means the builder failed or a modified or deleted row met a table
        /// without a primary key; then no "sql" table is returned. Every value becomes a quoted
        /// literal passed through formaterowcol.
        /// </summary>
        [System.Web.Services.WebMethodAttribute()]
        public DataSet UpdateEntitySql(DataSet EntityChanges,string EntityName,int TimeOut) {
            DataSet ds=new DataSet();
            DataTable retTable=new DataTable("ret");
            retTable.Columns.Add("ret",System.Type.GetType("System.Int16"));
            DataTable sqlTable=new DataTable("sql");
            sqlTable.Columns.Add("sql",System.Type.GetType("System.String"));
            System.Data.DataRow retRow=retTable.NewRow();
                
            if (EntityChanges!=null) { 
                EntityChanges=formatedate(EntityChanges);
                DataSet tmpds=EntityChanges.Copy();
                SqlCommand1.CommandText="select * from " + EntityName ;   
                System.Data.OleDb.OleDbDataAdapter DataAdapter1=new System.Data.OleDb.OleDbDataAdapter(SqlCommand1);
                System.Data.OleDb.OleDbCommandBuilder rowbuilder;
                System.Data.DataTable DataTable2=new System.Data.DataTable();
                System.Data.OleDb.OleDbDataAdapter sDataAdapter=new System.Data.OleDb.OleDbDataAdapter();
                // Reads the table's schema, including its primary key, with zero rows. The key
                // columns later form the WHERE clause of the generated UPDATE and DELETE
                // statements. Under MSDAORA, SqlFitProvider turns this text into "select * from
                // <name> where rownum<=0", with the name lowered.
                System.Data.OleDb.OleDbCommand sSelectCommand = new System.Data.OleDb.OleDbCommand( "select top 0 * from " + EntityName, SqlCommand1.Connection );

                SqlFitProvider(sSelectCommand);

                sDataAdapter.SelectCommand = sSelectCommand;
                sDataAdapter.MissingSchemaAction = System.Data.MissingSchemaAction.AddWithKey;
                sDataAdapter.Fill(DataTable2);
                sDataAdapter.Dispose();
                try{
                    // The builder only supplies text here: its insert command provides the column
                    // list used for both inserts and updates.
                    rowbuilder = new System.Data.OleDb.OleDbCommandBuilder(DataAdapter1);  
                }catch{
                    retRow["ret"]=-1;
                    retTable.Rows.Add(retRow);
                    ds.Tables.Add(retTable);
                    return ds;
                }
                foreach(System.Data.DataRow dr in tmpds.Tables[EntityName].Rows){
                    switch(dr.RowState.ToString().Trim()){
                            case "Added":
                                // The builder's insert text is upper-cased and respaced so each
                                // column is followed by a space before its comma or ")". For an
                                // insert of the form "INSERT INTO T (A, B, C) VALUES (?, ?, ?)"
                                // this gives "INSERT INTO T (A , B , C ) VALUES (? , ? , ? )".
                                // strColumns is "A , B , C", the text between "(" and the space
                                // before the first ")".
                                string sqlInsert=rowbuilder.GetInsertCommand().CommandText.ToUpper();    
                                sqlInsert=sqlInsert.Replace(","," ,").Replace(")"," )");
                                int ColumnStartIndex=sqlInsert.IndexOf("(")+1;
                                int ColumnEndIndex=sqlInsert.IndexOf(")")-1;
                                string strColumns=sqlInsert.Substring(ColumnStartIndex,ColumnEndIndex-ColumnStartIndex);
                                       
                                    int DataStartIndex=sqlInsert.ToUpper().IndexOf("VALUES")+6;
                                    // The statement is cut back to end at "VALUES" plus " (". The
                                    // literal values are collected in strData and appended after
                                    // the loop.
                                    sqlInsert=sqlInsert.Substring(0,DataStartIndex)+" (";
                                    string strData="";
                                    bool Lastone=false;
                                    int tmpnexti=0;
                                    int nexti=0;
                                    // A null column is removed from the header, the first one by
                                    // replacing "(A ," with "(" and any other by deleting ", B ",
                                    // and it contributes no value. Row A=1, B=null, C=x gives
                                    // header "(A , C )" and strData "'1','x')", so the statement
                                    // is "INSERT INTO T (A , C ) VALUES ('1','x')". When the last
                                    // column is null, the trailing comma of the values becomes
                                    // ")". When every column is null, no values are appended.
                                    do{
                                        nexti=strColumns.IndexOf(",",tmpnexti);
                                        string TmpColumnname;
                                        if(nexti<0){
                                            TmpColumnname=strColumns.Substring(tmpnexti).Trim();
                                            if(dr[TmpColumnname.Trim()]==System.DBNull.Value){
                                                sqlInsert=sqlInsert.Replace("("+TmpColumnname.Trim()+" ,","(").Replace(", "+TmpColumnname.Trim()+" ","");
                                                if(strData.IndexOf(",")>0) {                                                                                                                
                                                    strData=strData.Substring(0,strData.Length-1)+")";                                                    
                                                }
                                            }else{
                                                strData+="'"+formaterowcol(dr[TmpColumnname.Trim()].ToString())+"')";
                                            }                                            
                                            Lastone=true;                            
                                        }else{
                                            TmpColumnname=strColumns.Substring(tmpnexti,nexti-tmpnexti);
                                            if(dr[TmpColumnname.Trim()]==System.DBNull.Value){
                                                sqlInsert=sqlInsert.Replace("("+TmpColumnname.Trim()+" ,","(").Replace(", "+TmpColumnname.Trim()+" ","" );
                                            }else{
                                                strData+="'"+formaterowcol(dr[TmpColumnname.Trim()].ToString())+"',";                                                
                                            }
                                            tmpnexti=nexti+1;
                                        }
                                    }while(!Lastone);
                                
                                DataRow Row=sqlTable.NewRow();
                                Row["sql"]=sqlInsert+strData;
                                sqlTable.Rows.Add(Row);
                                break;
                            case "Modified":
                                // Uses the same column list as inserts, so every column is set,
                                // with nulls written as NULL. The row above gives "UPDATE T SET A
                                // ='1', B =NULL,C='x' WHERE 1=1 ", followed by "AND id='7' " for
                                // each primary-key column of DataTable2. WHERE 1=1 lets every key
                                // condition start with AND. A table with no primary key ends the
                                // whole method with -1.
                                string sqlUpdate=rowbuilder.GetInsertCommand().CommandText.ToUpper();    
                                sqlUpdate=sqlUpdate.Replace(","," ,").Replace(")"," )");
                                int mColumnStartIndex=sqlUpdate.IndexOf("(")+1;
                                int mColumnEndIndex=sqlUpdate.IndexOf(")")-1;
                                string mstrColumns=sqlUpdate.Substring(mColumnStartIndex,mColumnEndIndex-mColumnStartIndex);
                                sqlUpdate= "UPDATE "+EntityName+" SET ";
                                bool Lastone1=false;
                                int tmpnexti1=0;
                                int nexti1=0;
                                do{
                                    
                                    nexti1=mstrColumns.IndexOf(",",tmpnexti1);
                                    string TmpColumnname;
                                    if(nexti1<0){
                                        TmpColumnname=mstrColumns.Substring(tmpnexti1).Trim();
                                        if(dr[TmpColumnname.Trim()]==System.DBNull.Value){
                                            sqlUpdate+=TmpColumnname+"=NULL WHERE 1=1 ";
                                        }else{
                                            sqlUpdate+=TmpColumnname+"='"+formaterowcol(dr[TmpColumnname.Trim()].ToString())+"' "+"WHERE 1=1 ";
                                        }
                                        Lastone1=true;                            
                                    }else{
                                        TmpColumnname=mstrColumns.Substring(tmpnexti1,nexti1-tmpnexti1);
                                        if(dr[TmpColumnname.Trim()]!=System.DBNull.Value){
                                            sqlUpdate+=TmpColumnname+"='"+formaterowcol(dr[TmpColumnname.Trim()].ToString())+"',";                                                
                                        }else{
                                            sqlUpdate+=TmpColumnname+"=NULL,";
                                        }
                                        tmpnexti1=nexti1+1;
                                    }
                                }while(!Lastone1);
                            
                                System.Data.DataColumn[] pks=DataTable2.PrimaryKey;
                                if(pks.Length==0){
                                    retRow["ret"]=-1;
                                    retTable.Rows.Add(retRow);
                                    ds.Tables.Add(retTable);
                                    return ds;                                   
                                }else{
                                    for(int i=0;i<pks.Length;i++){
                                        sqlUpdate+="AND "+pks[i].ColumnName+"='"+formaterowcol(dr[pks[i].ColumnName].ToString())+"' ";
                                    }
                                }                                
                                DataRow updateRow=sqlTable.NewRow();
                                updateRow["sql"]=sqlUpdate;
                                sqlTable.Rows.Add(updateRow);
                                break;
                            case "Deleted":
                                // A deleted row cannot be read in its Current version.
                                // RejectChanges on this copy restores the row, so its key values
                                // can be read below without touching the caller's DataSet. The
                                // statement becomes "DELETE FROM T WHERE 1=1 AND id='7' ", and a
                                // keyless table again ends the method with -1.
                                dr.RejectChanges();
                                string sqlDelete="DELETE FROM "+EntityName+" WHERE 1=1 ";
                                System.Data.DataColumn[] pks1=DataTable2.PrimaryKey;
                                if(pks1.Length==0){
                                    retRow["ret"]=-1;
                                    retTable.Rows.Add(retRow);
                                    ds.Tables.Add(retTable);
                                    return ds;                                   
                                }else{
                                    for(int i=0;i<pks1.Length;i++){
                                        sqlDelete+="AND "+pks1[i].ColumnName+"='"+formaterowcol(dr[pks1[i].ColumnName].ToString())+"' ";
                                    }
                                }                                
                                DataRow delRow=sqlTable.NewRow();
                                delRow["sql"]=sqlDelete;
                                sqlTable.Rows.Add(delRow);
                                break;
                            // Unchanged rows produce no statement.
                            default:
                                break;
                    }
          
                }
                DataAdapter1.Dispose();
                rowbuilder.Dispose();
                retRow["ret"]=1;
                retTable.Rows.Add(retRow);
                ds.Tables.Add(retTable);
                ds.Tables.Add(sqlTable);
                return ds;
            }else{
                retRow["ret"]=0;
                retTable.Rows.Add(retRow);
                ds.Tables.Add(retTable);
                return ds;
            }
        }
        
        /// <summary>
        /// Combines the view splitting of UpdateMutipleEntity with the statement generation of
        /// UpdateEntitySql. For each base table of a schema-bound view, it narrows the changes to
        /// that table's columns and appends its INSERT, UPDATE and DELETE text to one shared "sql"
        /// table, grouped by base table in catalog order. ret is -5 when EntityName is not a
        /// schema-bound view, checked before the null-DataSet test; 0 for no DataSet; -1 on a
        /// builder failure or keyless table, dropping the statements gathered so far; and 1
        /// otherwise.
        /// </summary>
        [System.Web.Services.WebMethodAttribute()]
        public DataSet UpdateMutipleEntitySql(DataSet EntityChanges,string EntityName,int TimeOut,string HeadString,string parentrelationcolumn,string childrelationcolumn) {
            DataSet ds=new DataSet();
            DataTable retTable=new DataTable("ret");
            retTable.Columns.Add("ret",System.Type.GetType("System.Int16"));
            DataTable sqlTable=new DataTable("sql");
            sqlTable.Columns.Add("sql",System.Type.GetType("System.String"));
            System.Data.DataRow retRow=retTable.NewRow();
            if(!CheckViewState(EntityName)){
                retRow["ret"]=-5;
                retTable.Rows.Add(retRow);
                ds.Tables.Add(retTable);
                return ds;  
            }
            if (EntityChanges!=null) { 
                EntityChanges=formatedate(EntityChanges);

                System.Data.OleDb.OleDbCommand cmdTmp=new System.Data.OleDb.OleDbCommand();
                System.Data.OleDb.OleDbCommand cmd=new System.Data.OleDb.OleDbCommand();
                System.Data.OleDb.OleDbConnection cn=this.SqlConnection1;
                // Base-table discovery, select-list parsing, column stripping and alias renaming
                // follow UpdateMutipleEntity step for step. Only the final step differs:
                // statements are generated instead of running Update.
                SqlCommand1.CommandText="select name,id from sysobjects where id in (select depid from sysdepends where id in (select id from sysobjects where name='" + escapevalue(EntityName.Trim()) +"' and xtype='V') group by depid)";
                SqlCommand1.Connection=cn;
                System.Data.OleDb.OleDbDataAdapter DataAdapter1=new System.Data.OleDb.OleDbDataAdapter(SqlCommand1);
                System.Data.DataTable DataTable1=new System.Data.DataTable();
                DataAdapter1.Fill(DataTable1);
                foreach(System.Data.DataRow dr in DataTable1.Rows){
                    cmdTmp.CommandText="select text from syscomments where id in (select id from sysobjects where name='" + escapevalue(EntityName.Trim()) +"' and xtype='V')"; 
                    cmdTmp.Connection=cn;
                    string viewsource=(string)cmdTmp.ExecuteScalar();
                    DataSet tmpds=EntityChanges.Copy();
                    int firstindex=viewsource.ToUpper().IndexOf("SELECT")+6;
                    int lastindex=viewsource.ToUpper().IndexOf("FROM")-1;
                    string strProps=viewsource.Substring(firstindex,lastindex-firstindex);
                    bool Lastone=false;
                    int tmpnexti=0;
                    int nexti=0;
                    cmd.CommandText="select  ";
                    do{
                        nexti=strProps.IndexOf(",",tmpnexti);
                        string TmpItem;
                        if(nexti<0){
                            TmpItem=strProps.Substring(tmpnexti);
                            Lastone=true;                            
                        }else{
                            TmpItem=strProps.Substring(tmpnexti,nexti-tmpnexti);
                            tmpnexti=nexti+1;
                        }
                        string relationcolumn;
                        if(HeadString.Trim()==EntityName.Trim()){
                            relationcolumn=parentrelationcolumn.Trim();
                        }else{
                            relationcolumn=childrelationcolumn.Trim();
                        }
                        if(TmpItem.ToLower().IndexOf("dbo."+dr["name"].ToString().Trim().ToLower()+".")<0&&TmpItem.Substring(TmpItem.LastIndexOf(".")+1).ToLower()!=relationcolumn.ToLower())
                        {
                            string Columnname=TmpItem.Substring(TmpItem.LastIndexOf(".")+1);
                            if(Columnname.ToUpper().IndexOf("AS ")>0){
                                Columnname=TmpItem.Substring(TmpItem.ToUpper().IndexOf("AS ")+3).Trim();                                 
                            }else{
                                Columnname=Columnname.Trim();
                            }
                            tmpds.Tables[EntityName].Columns.Remove(Columnname);                            
                        }else{
                            char[] a={'*','/','+','-','(',')'};
                            string Columnname=TmpItem.Substring(TmpItem.LastIndexOf(".")+1);
                            if(TmpItem.IndexOfAny(a)==-1){ 
                                if(Columnname.ToUpper().IndexOf("AS ")>0){
                                    Columnname=TmpItem.Substring(TmpItem.ToUpper().IndexOf("AS ")+3).Trim();
                                    int end=TmpItem.ToUpper().IndexOf("AS ")-(TmpItem.LastIndexOf(".")+1)-1;
                                    string newcolumn=TmpItem.Substring(TmpItem.LastIndexOf(".")+1,end).Trim();
                                    tmpds.Tables[EntityName].Columns[Columnname].ColumnName=newcolumn;                      
                                    Columnname=tmpds.Tables[EntityName].Columns[newcolumn].ColumnName;
                                }else{
                                    Columnname=Columnname.Trim();
                                }
                            }else{
                                Columnname=null;
                            }
                            if(Columnname!=null){
                                cmd.CommandText=cmd.CommandText+Columnname+",";
                            }
                        }
                    }while(!Lastone);
                    if(cmd.CommandText.LastIndexOf(",")==cmd.CommandText.Length-1){
                        cmd.CommandText=cmd.CommandText.Substring(0,cmd.CommandText.Length-1);
                    }
                    tmpds.Tables[EntityName].TableName=dr["name"].ToString().Trim();

                    System.Data.DataTable DataTable2=new System.Data.DataTable();
                    System.Data.OleDb.OleDbDataAdapter sDataAdapter=new System.Data.OleDb.OleDbDataAdapter();
                    System.Data.OleDb.OleDbCommand sSelectCommand = new System.Data.OleDb.OleDbCommand( "select top 0 * from " + dr["name"].ToString().Trim(), cn );
                    sDataAdapter.SelectCommand = sSelectCommand;
                    sDataAdapter.MissingSchemaAction = System.Data.MissingSchemaAction.AddWithKey;
                    sDataAdapter.Fill(DataTable2);
                    
                    // A base table whose primary key is not fully present in the narrowed copy
                    // contributes no statements, and ret can still end as 1.
                    if(CheckPrimaryKeys(DataTable2,tmpds.Tables[dr["name"].ToString().Trim()])){
                        cmd.CommandText=cmd.CommandText+" from";
                        cmd.CommandText=cmd.CommandText+" "+dr["name"].ToString().Trim();
                        cmd.Connection=cn;
                        DataAdapter1=new System.Data.OleDb.OleDbDataAdapter(cmd);
                        System.Data.OleDb.OleDbCommandBuilder rowbuilder;
                        try{
                            rowbuilder = new System.Data.OleDb.OleDbCommandBuilder(DataAdapter1);                
                        }catch{
                            retRow["ret"]=-1;
                            retTable.Rows.Add(retRow);
                            ds.Tables.Add(retTable);
                            return ds;
                        }
                        // Rows are read from the narrowed copy and the builder sits over the
                        // narrowed select. Each INSERT and UPDATE therefore lists only this base
                        // table's kept columns, and UPDATE and DELETE name the base table rather
                        // than the view.
                        foreach(System.Data.DataRow tmpdr in tmpds.Tables[dr["name"].ToString().Trim()].Rows){
                            switch(tmpdr.RowState.ToString().Trim()){
                            case "Added":
                                string sqlInsert=rowbuilder.GetInsertCommand().CommandText.ToUpper();    
                                sqlInsert=sqlInsert.Replace(","," ,").Replace(")"," )");
                                int ColumnStartIndex=sqlInsert.IndexOf("(")+1;
                                int ColumnEndIndex=sqlInsert.IndexOf(")")-1;
                                string strColumns=sqlInsert.Substring(ColumnStartIndex,ColumnEndIndex-ColumnStartIndex);
                                       
                                    int DataStartIndex=sqlInsert.ToUpper().IndexOf("VALUES")+6;
                                    sqlInsert=sqlInsert.Substring(0,DataStartIndex)+" (";
                                    string strData="";
                                    bool Lastone2=false;
                                    int tmpnexti2=0;
                                    int nexti2=0;
                                    do{
                                        nexti2=strColumns.IndexOf(",",tmpnexti2);
                                        string TmpColumnname;
                                        if(nexti2<0){
                                            TmpColumnname=strColumns.Substring(tmpnexti2).Trim();
                                            if(tmpdr[TmpColumnname.Trim()]==System.DBNull.Value){
                                                sqlInsert=sqlInsert.Replace("("+TmpColumnname.Trim()+" ,","(").Replace(", "+TmpColumnname.Trim()+" ","");
                                                if(strData.IndexOf(",")>0) {                                                                                                                
                                                    strData=strData.Substring(0,strData.Length-1)+")";                                                    
                                                }
                                            }else{
                                                strData+="'"+formaterowcol(tmpdr[TmpColumnname.Trim()].ToString())+"')";
                                            }                                            
                                            Lastone2=true;                            
                                        }else{
                                            TmpColumnname=strColumns.Substring(tmpnexti2,nexti2-tmpnexti2);
                                            if(tmpdr[TmpColumnname.Trim()]==System.DBNull.Value){
                                                sqlInsert=sqlInsert.Replace("("+TmpColumnname.Trim()+" ,","(").Replace(", "+TmpColumnname.Trim()+" ","");
                                            }else{
                                                strData+="'"+formaterowcol(tmpdr[TmpColumnname.Trim()].ToString())+"',";                                                
                                            }
                                            tmpnexti2=nexti2+1;
                                        }
                                    }while(!Lastone2);
                                
                                DataRow Row=sqlTable.NewRow();
                                Row["sql"]=sqlInsert+strData;
                                sqlTable.Rows.Add(Row);
                                break;
                            case "Modified":
                                string sqlUpdate=rowbuilder.GetInsertCommand().CommandText.ToUpper();    
                                sqlUpdate=sqlUpdate.Replace(","," ,").Replace(")"," )");
                                int mColumnStartIndex=sqlUpdate.IndexOf("(")+1;
                                int mColumnEndIndex=sqlUpdate.IndexOf(")")-1;
                                string mstrColumns=sqlUpdate.Substring(mColumnStartIndex,mColumnEndIndex-mColumnStartIndex);

                                sqlUpdate= "UPDATE "+dr["name"].ToString().Trim()+" SET ";
                                bool Lastone1=false;
                                int tmpnexti1=0;
                                int nexti1=0;
                                do{
                                    
                                    nexti1=mstrColumns.IndexOf(",",tmpnexti1);
                                    string TmpColumnname;
                                    if(nexti1<0){
                                        TmpColumnname=mstrColumns.Substring(tmpnexti1).Trim();
                                        if(tmpdr[TmpColumnname.Trim()]==System.DBNull.Value){
                                            sqlUpdate+=TmpColumnname+"=NULL WHERE 1=1 ";
                                        }else{
                                            sqlUpdate+=TmpColumnname+"='"+formaterowcol(tmpdr[TmpColumnname.Trim()].ToString())+"' "+"WHERE 1=1 ";
                                        }
                                        Lastone1=true;                            
                                    }else{
                                        TmpColumnname=mstrColumns.Substring(tmpnexti1,nexti1-tmpnexti1);
                                        if(tmpdr[TmpColumnname.Trim()]!=System.DBNull.Value){
                                            sqlUpdate+=TmpColumnname+"='"+formaterowcol(tmpdr[TmpColumnname.Trim()].ToString())+"',";                                                
                                        }else{
                                            sqlUpdate+=TmpColumnname+"=NULL,";
                                        }
                                        tmpnexti1=nexti1+1;
                                    }
                                }while(!Lastone1);
                            
                                System.Data.DataColumn[] pks=DataTable2.PrimaryKey;
                                if(pks.Length==0){
                                    retRow["ret"]=-1;
                                    retTable.Rows.Add(retRow);
                                    ds.Tables.Add(retTable);
                                    return ds;                                   
                                }else{
                                    for(int i=0;i<pks.Length;i++){
                                        sqlUpdate+="AND "+pks[i].ColumnName+"='"+formaterowcol(tmpdr[pks[i].ColumnName].ToString())+"' ";
                                    }
                                }                                
                                DataRow updateRow=sqlTable.NewRow();
                                updateRow["sql"]=sqlUpdate;
                                sqlTable.Rows.Add(updateRow);
                                break;
                            case "Deleted":
                                // Restores the deleted row in the copy so its key values can be
                                // read for the DELETE condition.
                                tmpdr.RejectChanges();
                                string sqlDelete="DELETE FROM "+dr["name"].ToString().Trim()+" WHERE 1=1 ";
                                System.Data.DataColumn[] pks1=DataTable2.PrimaryKey;
                                if(pks1.Length==0){
                                    retRow["ret"]=-1;
                                    retTable.Rows.Add(retRow);
                                    ds.Tables.Add(retTable);
                                    return ds;                                   
                                }else{
                                    for(int i=0;i<pks1.Length;i++){
                                        sqlDelete+="AND "+pks1[i].ColumnName+"='"+formaterowcol(tmpdr[pks1[i].ColumnName].ToString())+"' ";
                                    }
                                }                                
                                DataRow delRow=sqlTable.NewRow();
                                delRow["sql"]=sqlDelete;
                                sqlTable.Rows.Add(delRow);
                                break;
                            default:
                                break;
                            }
                          
                        }    
                        DataAdapter1.Dispose();
                        rowbuilder.Dispose();
                    }
                }
                retRow["ret"]=1;
                retTable.Rows.Add(retRow);
                ds.Tables.Add(retTable);
                ds.Tables.Add(sqlTable);
                return ds;
            }else{
                retRow["ret"]=0;
                retTable.Rows.Add(retRow);
                ds.Tables.Add(retTable);
                return ds;
            }
        }

        
        /// <summary>
        /// Returns true only when srcTable has a primary key and every one of its column names
        /// exists in cmpTable; a keyless srcTable gives false. Example: a key (id, line) checked
        /// against a table holding only id counts 1 of 2 and returns false.
        /// </summary>
        private bool CheckPrimaryKeys(System.Data.DataTable srcTable,System.Data.DataTable cmpTable)
        {
            System.Data.DataColumn[] pks=srcTable.PrimaryKey;
            if(pks.Length==0){
                return false;                                   
            }else{
                int count=0;
                for(int i=0;i<pks.Length;i++){
                    if(cmpTable.Columns.Contains(pks[i].ColumnName)){
                        count+=1;
                    }
                }
                if(count==pks.Length){
                    return true;
                }else{
                    return false;
                }
            }
        }         
        /// <summary>
        /// Runs the getmbmcx procedure as a text batch. prod and sqlWhere are quoted through
        /// escapevalue and the two integers are inlined; for instance prod "A'1", direction 1,
        /// levelflag 2 and an empty sqlWhere give "execute getmbmcx 'A''1',1,2,''". The result
        /// lands in the DataSet table "#mbmcx", where the # is just part of the name. Then
        /// gridtitle rows registered under "mbmcx" for lang decorate its columns by the same rules
        /// as in GetEntityEx.
        /// </summary>
        [System.Web.Services.WebMethodAttribute()]
        public DataSet GetMbmCx(string prod,int direction,int levelflag,int TimeOut,string lang,string sqlWhere) {
            DataSet resultset=new DataSet();
            DataTable gridrs=new DataTable();
            string strTable="#mbmcx";
            SqlCommand1.CommandText= "execute getmbmcx '" + escapevalue(prod.Trim())+ "'," + direction.ToString().Trim() + "," +levelflag.ToString().Trim()+ ",'"+escapevalue(sqlWhere)+"'";
            SqlCommand1.CommandTimeout=TimeOut;
            System.Data.OleDb.OleDbDataAdapter DataAdapter1=new System.Data.OleDb.OleDbDataAdapter(SqlCommand1);
            DataAdapter1.Fill(resultset,strTable);
            
            SqlCommand1.CommandText="select * from gridtitle where tablename='mbmcx' and lang='"+escapevalue(lang)+"'";
            DataAdapter1.SelectCommand = SqlCommand1;
            DataAdapter1.Fill(gridrs);
            foreach(System.Data.DataRow dr in gridrs.Rows){
                if(resultset.Tables[strTable].Columns[dr["columnname"].ToString().Trim()]==null) continue;
                if(dr["columnname"].ToString()!="")
                 SetProperty(resultset.Tables[strTable].Columns[dr["columnname"].ToString().Trim()],"columnname",dr["columnname"].ToString().Trim());
                if(dr["title"].ToString()!="")
                 SetProperty(resultset.Tables[strTable].Columns[dr["columnname"].ToString().Trim()],"title",dr["title"].ToString().Trim());
                if(dr["titlelength"].ToString()!="")
                 SetProperty(resultset.Tables[strTable].Columns[dr["columnname"].ToString().Trim()],"titlelength",dr["titlelength"].ToString().Trim());
                if(dr["columnlength"].ToString()!="")
                 SetProperty(resultset.Tables[strTable].Columns[dr["columnname"].ToString().Trim()],"columnlength",dr["columnlength"].ToString().Trim());
                if(dr["valuedfromtable"].ToString()!="")
                 SetProperty(resultset.Tables[strTable].Columns[dr["columnname"].ToString().Trim()],"valuedfromtable",dr["valuedfromtable"].ToString().Trim());
                if(dr["valuedfromcolumn"].ToString()!="")
                 SetProperty(resultset.Tables[strTable].Columns[dr["columnname"].ToString().Trim()],"valuedfromcolumn",dr["valuedfromcolumn"].ToString().Trim());
                if(dr["valuedfromshowcolumn"].ToString()!="")
                 SetProperty(resultset.Tables[strTable].Columns[dr["columnname"].ToString().Trim()],"valuedfromshowcolumn",dr["valuedfromshowcolumn"].ToString().Trim());
                if(dr["dependcolumn"].ToString()!="")
                 SetProperty(resultset.Tables[strTable].Columns[dr["columnname"].ToString().Trim()],"dependcolumn",dr["dependcolumn"].ToString().Trim());
                if(dr["valueddependcolumn"].ToString()!="")
                 SetProperty(resultset.Tables[strTable].Columns[dr["columnname"].ToString().Trim()],"valueddependcolumn",dr["valueddependcolumn"].ToString().Trim());
                if(dr["fromcondition"].ToString()!="")
                 SetProperty(resultset.Tables[strTable].Columns[dr["columnname"].ToString().Trim()],"fromcondition",dr["fromcondition"].ToString().Trim());
                if(dr["expression"].ToString()!="")
                 SetProperty(resultset.Tables[strTable].Columns[dr["columnname"].ToString().Trim()],"expression",dr["expression"].ToString().Trim());
                if(dr["maxvalue"].ToString()!="")
                 SetProperty(resultset.Tables[strTable].Columns[dr["columnname"].ToString().Trim()],"maxvalue",dr["maxvalue"].ToString().Trim());
                if(dr["minvalue"].ToString()!="")
                 SetProperty(resultset.Tables[strTable].Columns[dr["columnname"].ToString().Trim()],"minvalue",dr["minvalue"].ToString().Trim());
                if(dr["inqsql"].ToString()!="")
                 SetProperty(resultset.Tables[strTable].Columns[dr["columnname"].ToString().Trim()],"inqsql",dr["inqsql"].ToString().Trim());
                if(dr["textlength"].ToString()!="")
                 SetProperty(resultset.Tables[strTable].Columns[dr["columnname"].ToString().Trim()],"textlength",dr["textlength"].ToString().Trim());
                if(dr["labellength"].ToString()!="")
                 SetProperty(resultset.Tables[strTable].Columns[dr["columnname"].ToString().Trim()],"labellength",dr["labellength"].ToString().Trim());
                if(dr["scale"].ToString()!="")
                 SetProperty(resultset.Tables[strTable].Columns[dr["columnname"].ToString().Trim()],"scale",dr["scale"].ToString().Trim());
                if(dr["isurl"].ToString()!="")
                 SetProperty(resultset.Tables[strTable].Columns[dr["columnname"].ToString().Trim()],"isurl",dr["isurl"].ToString().Trim());
                if(dr["tooltip"].ToString()!="")
                 SetProperty(resultset.Tables[strTable].Columns[dr["columnname"].ToString().Trim()],"tooltip",dr["tooltip"].ToString().Trim());
            }
            DataAdapter1.Dispose();
            return resultset;
        }        
        
        
        /// <summary>
        /// Runs the getfma procedure for prod and returns its result in a DataSet table named
        /// "#fma". No gridtitle settings are applied here.
        /// </summary>
        [System.Web.Services.WebMethodAttribute()]
        public DataSet Getfma(string prod,int TimeOut,string lang) {
            DataSet resultset=new DataSet();
            string strTable="#fma";       
            SqlCommand1.CommandText= "execute getfma '" + escapevalue(prod.Trim()) + "'";
            SqlCommand1.CommandTimeout=TimeOut;
            System.Data.OleDb.OleDbDataAdapter DataAdapter1=new System.Data.OleDb.OleDbDataAdapter(SqlCommand1);
            DataAdapter1.Fill(resultset,strTable);
            DataAdapter1.Dispose();
            return resultset;
        }        


        /// <summary>
        /// Stores keyvalue under key in the column's ExtendedProperties, replacing any earlier
        /// value. The Remove is needed because Add on that collection throws for an existing key. A
        /// null keyvalue leaves the column unchanged; a null column with a non-null value throws.
        /// </summary>
        public void SetProperty(DataColumn myColumn,string key,string keyvalue)
        {
            if(keyvalue!=null)
            {
                if(myColumn.ExtendedProperties[key]!=null)
                {
                    myColumn.ExtendedProperties.Remove(key);
                }
                myColumn.ExtendedProperties.Add(key,keyvalue);
            }
        }
        /// <summary>
        /// Returns a stored property as text. When it is absent, "title" falls back to the column
        /// name, so an undecorated column's title is its name; any other key gives null.
        /// </summary>
        public string GetProperty(DataColumn myColumn,string key)
        {
            if(myColumn.ExtendedProperties[key]!=null)
            {
                return myColumn.ExtendedProperties[key].ToString();
            } 
            else
            {
                if(key=="title")
                {
                    return myColumn.ColumnName;
                }
                else return null;
            }
        }
        /// <summary>
        /// Builds a cross-tab from three columns of tablename: one output row per distinct col0
        /// value and one output column per distinct col1 value, holding col2. Rows are read ordered
        /// by col0, so equal col0 values arrive together and are gathered into one row until the
        /// value changes. Example: (1,A,5), (1,B,7), (2,A,3) give columns col0, A, B and rows 1|5|7
        /// and 2|3|empty. Empty is 0 when defaultflag is set and DBNull otherwise.
        /// </summary>
        public System.Data.DataTable Pivot(string col0,string col1,string col2,string tablename,System.Data.OleDb.OleDbConnection cn,bool defaultflag)
        {
            System.Data.DataTable myTable=new System.Data.DataTable("result");
            System.Data.OleDb.OleDbConnection dbcn;
            System.Data.OleDb.OleDbCommand dbcmd1,dbcmd2;
            System.Data.OleDb.OleDbDataAdapter dbadp1,dbadp2;
            DataSet mydataset=new DataSet();
            dbcn=cn;

            dbcmd1=new System.Data.OleDb.OleDbCommand();
            dbadp1=new System.Data.OleDb.OleDbDataAdapter();
            dbcmd1.Connection=dbcn;
            // The names are placed into the SQL as given. They must equal the column names the
            // adapter reports, because the copy step and the dr[col...] lookups use them to find
            // columns.
            dbcmd1.CommandText="select "+col0+","+col1+","+col2+" from "+tablename+" order by "+col0;
            dbadp1.SelectCommand=dbcmd1;
            dbadp1.Fill(mydataset,"table");

            System.Data.DataColumnCollection myDataColumns=mydataset.Tables["table"].Columns;
            // Copies each fetched column except col1 and col2, which leaves col0 as the output's
            // first column, keeping its type and caption.
            foreach(System.Data.DataColumn dc in myDataColumns)
            {
                if(dc.ColumnName==col1 || dc.ColumnName==col2){}
                else
                {
                    System.Data.DataColumn tempcol=new System.Data.DataColumn();
                    tempcol.DataType=dc.DataType;
                    tempcol.ColumnName=dc.ColumnName;
                    tempcol.Caption=dc.Caption;
                    myTable.Columns.Add(tempcol);
                    tempcol.Dispose();
                }
            }         


            dbcmd2=new System.Data.OleDb.OleDbCommand();
            dbadp2=new System.Data.OleDb.OleDbDataAdapter();
            dbcmd2.Connection=dbcn;
            // The sorted distinct col1 values become the new column names in that order. Each new
            // column takes the type of myDataColumns[2], the third fetched column, which is col2.
            dbcmd2.CommandText="select distinct "+col1+" from "+tablename+" order by "+col1;
            dbadp2.SelectCommand=dbcmd2;
            dbadp2.Fill(mydataset,"subtable");

            System.Data.DataRowCollection mysubcol=mydataset.Tables["subtable"].Rows;
            foreach(System.Data.DataRow dr in mysubcol)
            {
                System.Data.DataColumn tempcol=new System.Data.DataColumn();
                tempcol.DataType=myDataColumns[2].DataType;
                tempcol.ColumnName=dr[col1].ToString();
                tempcol.Caption=dr[col1].ToString();
                if(defaultflag)
                {
                    // DefaultValue applies to rows created afterwards. With defaultflag, each col1
                    // cell that a col0 group never fills is 0 instead of DBNull.
                    tempcol.DefaultValue=0;
                }
                myTable.Columns.Add(tempcol);
                tempcol.Dispose();
            }
            mydataset.Tables.Remove("subtable");
            
            System.Data.DataRowCollection myRows=mydataset.Tables["table"].Rows;
            // isnewline is false only before the first source row, and tempdr always holds the row
            // being gathered. When a row's col0 text differs from tempdr's, tempdr is added and a
            // new one started. Otherwise the row's col2 goes into the column named by its col1, so
            // a repeated (col0, col1) pair keeps the last col2 read.
            bool isnewline=false;

            DataRow tempdr=myTable.NewRow();
            foreach(System.Data.DataRow dr in myRows)
            {
                if(dr[col0].ToString()!=tempdr[col0].ToString() && isnewline)
                {
                    myTable.Rows.Add(tempdr);
                    tempdr=myTable.NewRow();
                    tempdr[col0]=dr[col0];
                    tempdr[dr[col1].ToString()]=dr[col2];
                }
                else
                {
                    if(!isnewline)
                    {
                        isnewline=true;
                        tempdr[col0]=dr[col0];
                        tempdr[dr[col1].ToString()]=dr[col2];
                    }
                    else
                    {
                        tempdr[dr[col1].ToString()]=dr[col2];
                    }
                }
            }
            // Adds the row still being gathered. With no source rows, that row is still added,
            // holding only DBNull or default values.
            myTable.Rows.Add(tempdr);
            mydataset.Tables.Remove("table");
            mydataset.Dispose();
            return myTable;
        }

        /// <summary>
        /// Creates a database table named after myTable.TableName and copies its rows into it. The
        /// first column comes from "create table" and each later one from "alter table ... add",
        /// with names in brackets and types from DataType2SqlType; i ends as the column count. Rows
        /// are inserted one statement each, with one positional "?" parameter per column in ordinal
        /// order. A failing statement throws to the caller and leaves earlier statements applied.
        /// </summary>
        public string CreateTable(System.Data.OleDb.OleDbConnection cn,System.Data.DataTable myTable)
        {
            string tablename=myTable.TableName;
            System.Data.DataColumnCollection cols=myTable.Columns;
            System.Data.OleDb.OleDbCommand cmd=new System.Data.OleDb.OleDbCommand();
            cmd.Connection=cn;
            //create table             
            int i=0;
            string sql,sqlwhere,sqltype,cname;
            foreach(System.Data.DataColumn col in cols)
            {
                sqltype=DataType2SqlType(col.DataType.ToString());
                cname=col.ColumnName;
                if(i==0)
                {
                    sql="create table "+tablename+"([" +cname+"] "+sqltype+")";
                    cmd.CommandText=sql;
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    sql="alter table "+tablename+" add [" +cname+"] "+sqltype;
                    cmd.CommandText=sql;
                    cmd.ExecuteNonQuery();
                }
                i++;
            }
           
            //insert values
            System.Data.DataRowCollection rows=myTable.Rows;
            sqlwhere="insert into "+tablename+" values (";
            foreach(System.Data.DataRow row in rows)
            {
                sql=sqlwhere;
                // The command is reused for every row, so its parameters are cleared first. OLE DB
                // binds "?" markers by position, so parameter j must carry row[j] for the j-th
                // column created above.
                cmd.Parameters.Clear();
                for(int j=0;j<i;j++)
                {
                    if(j==0)
                    {
                        sql+="?";
                    }
                    else
                    {
                        sql+=",?";
                    }
                    System.Data.Common.DbParameter value=cmd.CreateParameter();
                    value.Value=row[j];
                    cmd.Parameters.Add(value);
                }
                sql+=")";
                cmd.CommandText=sql;
                cmd.ExecuteNonQuery();
            }
            cmd.Dispose();
            return tablename;
        }
        
        /// <summary>
        /// Maps a .NET type name to the column type written by CreateTable. Strings become
        /// varchar(8000) and decimals decimal(38,8). Any other type, such as System.Boolean, yields
        /// the text "unknown DataType", which is then written into the DDL as that column's type.
        /// </summary>
        private string DataType2SqlType(string DataType)
        {
            string ret;
            switch(DataType)
            {
                case "System.String":
                    ret="varchar(8000)";
                    break;
                case "System.Double":
                    ret="float";
                    break;
                case "System.Int16":
                    ret="smallint";
                    break;
                case "System.Int32":
                    ret="int";
                    break;
                case "System.Int64":
                    ret="bigint";
                    break;
                case "System.Decimal":
                    ret="decimal(38,8)";
                    break;
                case "System.DateTime":
                    ret="datetime";
                    break;
                default:
                    ret="unknown DataType";
                    break;
            }
            return ret;
        }
        /// <summary>
        /// Returns the position of " top " in the lowered SQL, or 0 when it is absent; a match at
        /// index 0 also returns 0. Convert.ToInt16 throws OverflowException for a position above
        /// 32767.
        /// </summary>
        private int CheckTop(string sql)
        {
            int i=System.Convert.ToInt16(sql.ToLower().IndexOf(" top "));
            if(i>0){
                return i;
            }else{
                return 0;
            }
        }
       
        /// <summary>
        /// Rewrites a TOP n clause as a rownum limit for the MSDAORA provider; "SQLOLEDB.1" and
        /// every other provider keep the text. Example: in "select top 10 * from t where x=1", "
        /// top " is at 6 and the number runs from 11 to the next space at 13, giving "10". The text
        /// becomes "select * from t where x=1 and rownum&lt;=10"; without a WHERE, " where
        /// rownum&lt;=10" is appended instead. The rewrite keeps the lowered copy, literals
        /// included.
        /// </summary>
        private void SqlFitProvider(System.Data.OleDb.OleDbCommand Command1)
        {
            string strsql=Command1.CommandText.ToLower();
            switch(Command1.Connection.Provider.Trim()){
                    case "SQLOLEDB.1":
                        break;
                    case "MSDAORA":
                        int SQL_index=CheckTop(strsql);                         
                        if(SQL_index>0){
                            int tmpindex=System.Convert.ToInt16(strsql.IndexOf(" ",SQL_index+5));
                            string strnumberofrow=strsql.Substring(SQL_index+5,tmpindex-SQL_index-5);
                            string strsql1=strsql.Substring(0,SQL_index)+strsql.Substring(tmpindex);                           
                            if(strsql1.ToUpper().IndexOf("WHERE")>0){
                                strsql1=strsql1+" and rownum<="+strnumberofrow;
                            }else{
                                strsql1=strsql1+" where rownum<="+strnumberofrow;
                            }                            
                            Command1.CommandText=strsql1;
                        }
                        break;
                    default:
                        break; 
            }
        }
        /// <summary>
        /// Doubles each single quote so the value stays inside the '...' literal it is placed in;
        /// for example it's becomes it''s. null is returned as null, which string concatenation
        /// then treats as empty.
        /// </summary>
        private string escapevalue(string value){
            if(value==null)
            {
                return null;
            }
            return value.Replace("'","''");
        }
        /// <summary>
        /// Prepares a value for a quoted literal in generated SQL. Both paths trim trailing spaces,
        /// and single quotes are doubled, so "it's  " becomes "it''s". Leading spaces stay, and a
        /// null argument throws.
        /// </summary>
        public string formaterowcol(string rowcol){
            if(rowcol.IndexOf("'")<0)
            {                
                return(rowcol.TrimEnd(' '));
            } 
            else
            {
                string temp=rowcol.Replace("'","''");
                return(temp.TrimEnd(' '));
            }
        }
        /// <summary>
        /// Returns a copy of the DataSet in which every DateTime column is replaced by a string
        /// column of the same name holding datetext values, so dates reach the database as literal
        /// text. The replacement column is added last, which changes the column order. Rows are
        /// matched to the copy by index. Each row's state and both its original and current values
        /// are rebuilt, so adapters and the SQL generators see the same changes as in the input.
        /// </summary>
        public System.Data.DataSet formatedate(System.Data.DataSet tmpSet)
        {
			System.Data.DataSet ds=tmpSet.Copy();
            foreach(System.Data.DataTable dt in tmpSet.Tables){
            	foreach(System.Data.DataColumn dc in dt.Columns){
				    if(dc.DataType==System.Type.GetType("System.DateTime")){
					    ds.Tables[dt.TableName].Columns.Remove(dc.ColumnName);       
					    ds.Tables[dt.TableName].Columns.Add(dc.ColumnName,System.Type.GetType("System.String"));
                		int tmpindex=0;
					    foreach(System.Data.DataRow dr in dt.Rows){
                            System.Data.DataRow row=ds.Tables[dt.TableName].Rows[tmpindex];
                            // the copy keeps the row's state, its original date being the same text
                            if(dr.RowState!=DataRowState.Added){
                                // A column added after the fact is DBNull in every row version.
                                // For a row that is not Added: its current values are saved if it
                                // is Modified, and RejectChanges returns it to Unchanged
                                // (undeleting a Deleted copy). The original date text is then
                                // written and accepted as the Original version. Finally the row is
                                // deleted again, or its saved current values are written back,
                                // which marks it Modified again.
                                object[] current=row.RowState==DataRowState.Modified?row.ItemArray:null;
                                row.RejectChanges();
                                row[dc.ColumnName]=datetext(dr[dc.ColumnName,DataRowVersion.Original]);
                                row.AcceptChanges();
                                if(dr.RowState==DataRowState.Deleted) row.Delete();
                                if(current!=null) foreach(System.Data.DataColumn col in row.Table.Columns) if(!row[col].Equals(current[col.Ordinal])) row[col]=current[col.Ordinal];
                            }
                            if(dr.RowState==DataRowState.Added||dr.RowState==DataRowState.Modified){
                                // Added and Modified rows get their current date as text. A
                                // Deleted row keeps only the original set above, and Added rows
                                // skipped the block above because RejectChanges would have removed
                                // them from the copy.
                                row[dc.ColumnName]=datetext(dr[dc.ColumnName]);
							}
						    tmpindex++;						
					    }
				    }
			    }		
		    }
			return ds;
        }
        /// <summary>
        /// Formats the date as year-month-day hour:minute:second on a 24-hour clock with no zero
        /// padding; month 3, day 7 at 09:05:02 gives "...-3-7 9:5:2". DBNull is returned unchanged,
        /// and a value Convert.ToDateTime cannot read throws.
        /// </summary>
        private object datetext(object date)
        {
            if(date==System.DBNull.Value) return date;
            DateTime tmpdate=System.Convert.ToDateTime(date);
            return tmpdate.Year.ToString()+"-"+tmpdate.Month.ToString()+"-"+tmpdate.Day.ToString()+ 
                " "+tmpdate.Hour.ToString()+":"+tmpdate.Minute.ToString()+":"+tmpdate.Second.ToString();
        }
    }
}
