/*
 * Runs as a custom action of a Windows setup package. On install it checks for administrator
 * rights, then restores and customises a SQL Server database, records the install in the registry,
 * creates browser and uninstall shortcuts, rewrites web.config and tailors login.aspx. Nearly
 * every step reads its inputs from Context.Parameters, chiefly AppLocation, and progress is
 * appended to a log through WriteLog, which itself needs AppLocation. CreateShortcut and
 * ReviseWebConfig each call RetHttpUrl, so the site's port is fetched over HTTP twice. Uninstall
 * and Rollback remove the shortcuts.
 */
namespace dornefen
{  
	using System;
	using System.IO;
	using System.Data;
	using System.ComponentModel;
	using System.Configuration.Install;
	using System.Threading;
	using System.Collections;
	using System.Diagnostics;
	using Microsoft.Win32;
	using System.Data.SqlClient;
	using System.Xml;
	using System.Net;
	using System.Security.Principal;
	using IWshRuntimeLibrary;

	[RunInstaller(true)]
	public class Installer1 :System.Configuration.Install.Installer
	{
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Used as the database name and as the base name of its .mdf and .ldf files.
		/// </summary>
		public string appname="magicwhs";
		/// <summary>
		/// Serves as the SQL data source and is also substituted for "(local)" in the web.config
		/// connection string.
		/// </summary>
		public string instancename="(local)\\SQLEXPRESS";
		public Installer1()
		{
			InitializeComponent();
		}


		/// <summary>
		/// Records the install date and directory under HKLM\SOFTWARE, opening each level for
		/// writing. Both subkeys below SOFTWARE must already exist, since OpenSubKey returns null
		/// for a missing key.
		/// </summary>
		private void UpdateRegistry()
		{
			String directory = Context.Parameters["AppLocation"].ToString();
			Microsoft.Win32.RegistryKey objLocalMachine;
			objLocalMachine = Registry.LocalMachine;
			Microsoft.Win32.RegistryKey objSoftware = objLocalMachine.OpenSubKey("SOFTWARE",true);
			Microsoft.Win32.RegistryKey objZenlaVia = objSoftware.OpenSubKey("Zenlavia",true);
			Microsoft.Win32.RegistryKey objWHS = objZenlaVia.OpenSubKey("whs",true);
            // DateTime.ToString uses the current culture, so the stored date format follows the
            // machine's regional settings.
            objWHS.SetValue("installdate",System.DateTime.Today.ToString().Trim());
			objWHS.SetValue("installdir",directory);
		}

		/// <summary>
		/// Deletes the same four paths that CreateShortcut builds. Each path is checked with
		/// File.Exists first, so shortcuts that were never created are skipped; this lets Rollback
		/// call it after a partial install.
		/// </summary>
		private void RemoveShortcut()
		{

			string urlFileName = "\\" + GetProductName() + ".url";
			//系统收藏夹
			string FavoriteName = Environment.GetFolderPath(System.Environment.SpecialFolder.Favorites) + urlFileName;
			//桌面
			string DesktopName = Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory) + urlFileName;
			string ProgramsName = Environment.GetFolderPath(System.Environment.SpecialFolder.Programs) + urlFileName;
			// This entry is a .lnk rather than a .url because it launches an executable instead of
			// opening a web address.
			string UnInstallName = Environment.GetFolderPath(System.Environment.SpecialFolder.Programs) + "\\卸载神奇仓库管理软件.lnk";

			if (File.Exists(FavoriteName))
			{File.Delete(FavoriteName);}
			if (File.Exists(DesktopName))
			{File.Delete(DesktopName);}
			if (File.Exists(ProgramsName))
			{File.Delete(ProgramsName);}
			if (File.Exists(UnInstallName))
			{File.Delete(UnInstallName);}
		}

		/// <summary>
		/// AppLocation is joined to "web.config" with no separator, so it must end with a
		/// backslash; for example, "C:\site\" gives "C:\site\web.config".
		/// </summary>
		private void ReviseWebConfig()
		{
			XmlDocument xmldoc=new XmlDocument();
			String directory = Context.Parameters["AppLocation"].ToString();
			String configfilename=directory+"web.config";
			xmldoc.Load(configfilename);
			// Each child of appSettings is cast to XmlElement, so that section must contain only
			// elements.
			foreach (XmlNode nodes in xmldoc["configuration"]["appSettings"])
			{
				XmlElement xe=(XmlElement)nodes;
				if (xe.GetAttribute("key")=="dsn")
				{
					string sTemp=xe.GetAttribute("value");
					// Example: "data source=(local);Initial Catalog=magicerp" becomes "data
					// source=(local)\SQLEXPRESS;Initial Catalog=magicwhs".
					sTemp=sTemp.Replace("Initial Catalog=magicerp","Initial Catalog=magicwhs");
                    sTemp=sTemp.Replace("(local)",instancename);
					xe.SetAttribute("value",sTemp);
				}
				
			}

			//设置http://localhost/magicerp

			XmlNode nodeurl=xmldoc["configuration"]["applicationSettings"]["MagicControls.Properties.Settings"]["setting"];
			// Only the first "setting" element under that settings section is read, along with its
			// "value" child.
			XmlNode nodevalue=nodeurl["value"];
			string newhttpurl=RetHttpUrl();
			// The old value is logged before it is replaced, so the log keeps the original.
			WriteLog(nodevalue.InnerText);
			nodevalue.InnerText=nodevalue.InnerText.Replace("http://localhost/magicerp",newhttpurl);
			xmldoc.Save(configfilename);
		}	

		/// <summary>
		/// Copies optional branding images and the framework installer from SrcDir into the
		/// application folder, overwriting existing copies and skipping any that are missing. It
		/// then edits login.aspx, reading and writing it as GB2312 text.
		/// </summary>
		private void ReviseOther()
		{
			XmlDocument xmldoc=new XmlDocument();
			String directory = Context.Parameters["AppLocation"].ToString();
			String srcdir=Context.Parameters["SrcDir"].ToString();
			if (File.Exists(srcdir+"bjcenter.gif"))
			{
				File.Copy(srcdir+"bjcenter.gif",directory+"\\bjcenter.gif",true);
			}

			if (File.Exists(srcdir+"banner.gif"))
			{
				File.Copy(srcdir+"banner.gif",directory+"\\banner.gif",true);
			}
			
			if (File.Exists(srcdir+"whslog.gif"))
			{
				File.Copy(srcdir+"whslog.gif",directory+"\\whslog.gif",true);
			}
			if (File.Exists(srcdir+"dotnetfx\\dotnetfx.exe"))
			{
				File.Copy(srcdir+"dotnetfx\\dotnetfx.exe",directory+"\\dotnetfx.exe",true);
			}
			WriteLog("alter file ok");

			//修改登录检查
			string strfilename=directory+"\\login.aspx";
			// The whole file is read and both streams are closed before it is reopened with
			// FileMode.Create, which truncates it.
			FileStream fs = new FileStream(strfilename, FileMode.Open, FileAccess.Read);
			StreamReader sr=new StreamReader(fs,System.Text.Encoding.GetEncoding("gb2312"));
			String mycontext=sr.ReadToEnd();
			sr.Close();
			fs.Close();
			bool bl1=false;
			bool bl2=false;
			bool bl3=false;
			string CustTitle = Context.Parameters["CustTitle"];
			string CustBmess = Context.Parameters["CustBmess"];
			string CustManualUrl = Context.Parameters["CustManualUrl"];
			// OutStr starts as a single quote; each non-empty parameter appends "&name=value". It
			// stays "'" when all of them are empty or null.
			string OutStr="'";
			if(CustTitle!=null && CustTitle!="")
			{OutStr=OutStr+"&title="+CustTitle;}
			if(CustBmess!=null && CustBmess!="")
			{OutStr=OutStr+"&bmess="+CustBmess;}
			if(CustManualUrl!=null && CustManualUrl!="")
			{OutStr=OutStr+"&manualurl="+CustManualUrl;}
			if(OutStr!="'")
			{
				OutStr=OutStr+"'";
				// Every "openmain(" gets the fragment as a new first argument. With CustTitle "A"
				// and CustManualUrl "m.htm", it becomes "openmain('&title=A&manualurl=m.htm'".
				mycontext=mycontext.Replace("openmain(","openmain("+OutStr);
				bl1=true;
				WriteLog (OutStr);
			}
			//修改底部的显示
			string CustBottom1=Context.Parameters["CustBottom1"];
			if(CustBottom1!=null && CustBottom1!="")
			{
				// nLoc1 is the absolute position of the assignment. nLoc2 is the offset of the
				// first closing quote plus semicolon, measured from nLoc1.
				int nLoc1=mycontext.IndexOf("statement1=\"");
				WriteLog ("s1pos1:"+nLoc1);
				int nLoc2=mycontext.Substring(nLoc1).IndexOf("\";");
				WriteLog ("s1pos2:"+nLoc2);
				// The number 12 is the length of statement1=" (including the quote), so this takes
				// the old text between the quotes. Example: in statement1="Old text"; nLoc2 is 20,
				// so sb1 is "Old text" with length 8.
				string sb1=mycontext.Substring(nLoc1).Substring(12,nLoc2-12);
				WriteLog ("bottom1:"+sb1);
				// String.Replace changes every occurrence of the old text anywhere in the page,
				// not only inside this assignment.
				mycontext=mycontext.Replace(sb1,CustBottom1);
				bl2=true;
				WriteLog (CustBottom1);
			}
			string CustBottom2=Context.Parameters["CustBottom2"];
			if(CustBottom2!=null && CustBottom2!="")
			{
				int nLoc1=mycontext.IndexOf("statement2=\"");
				int nLoc2=mycontext.Substring(nLoc1).IndexOf("\";");
				// statement2=" is also 12 characters long, so the same offsets apply.
				string sb1=mycontext.Substring(nLoc1).Substring(12,nLoc2-12);
				mycontext=mycontext.Replace(sb1,CustBottom2);
				bl3=true;
				WriteLog(CustBottom2);
			}
			// The file is rewritten only when at least one change was applied; otherwise it stays
			// byte-for-byte unchanged.
			if(bl1||bl2||bl3)
			{
			//写文件
			fs = new FileStream(strfilename, FileMode.Create, FileAccess.Write);
			StreamWriter sw=new StreamWriter(fs,System.Text.Encoding.GetEncoding("gb2312"));
			sw.Write(mycontext);
			sw.Close();
			fs.Close();
			}
		}
	
		/// <summary>
		/// Creates three internet shortcuts to the discovered site URL, plus a Start-menu link that
		/// runs msiexec. RetHttpUrl is called before the try block, so its failures propagate.
		/// Inside the block, only COMException is caught and logged, so a shortcut failure does not
		/// stop the install.
		/// </summary>
		private void CreateShortcut()
		{
			string newhttpurl=RetHttpUrl();
			string urlFileName = "\\" + GetProductName() + ".url";
			//系统收藏夹
			string FavoriteName = Environment.GetFolderPath(System.Environment.SpecialFolder.Favorites) + urlFileName;
			//桌面
			string DesktopName = Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory) + urlFileName;
			//在程序启动菜单中建立快捷方式
			string ProgramsName = Environment.GetFolderPath(System.Environment.SpecialFolder.Programs) + urlFileName;
			//在程序启动菜单中建立卸载方式
			string UnInstallName = Environment.GetFolderPath(System.Environment.SpecialFolder.Programs) + "\\卸载神奇仓库管理软件.lnk";


			try
			{
				IWshRuntimeLibrary.IWshShell_Class mhWshShell=new IWshRuntimeLibrary.IWshShell_ClassClass();

				// 系统收藏夹
				IWshRuntimeLibrary.IWshURLShortcut favshortcut= mhWshShell.CreateShortcut(FavoriteName) as IWshRuntimeLibrary.IWshURLShortcut;
				// WSH returns a URL-shortcut object because the path ends in .url; that object
				// only needs a target address.
				favshortcut.TargetPath = newhttpurl;
				favshortcut.Save() ;

				// 桌面
				IWshRuntimeLibrary.IWshURLShortcut deskshortcut= mhWshShell.CreateShortcut(DesktopName) as IWshRuntimeLibrary.IWshURLShortcut;
				deskshortcut.TargetPath = newhttpurl;
				deskshortcut.Save() ;

				//开始菜单
				IWshRuntimeLibrary.IWshURLShortcut menushortcut= mhWshShell.CreateShortcut(ProgramsName) as IWshRuntimeLibrary.IWshURLShortcut;
				menushortcut.TargetPath = newhttpurl;
				menushortcut.Save() ;

				//卸载功能
				IWshRuntimeLibrary.WshShell wsshell =new IWshRuntimeLibrary.WshShellClass();
				IWshRuntimeLibrary.IWshShortcut  shortcutuninstall = (IWshRuntimeLibrary.IWshShortcut) wsshell.CreateShortcut(UnInstallName);
				shortcutuninstall.TargetPath = System.Environment.SystemDirectory + "\\msiexec.exe";
				// In WSH, window style 1 means a normal window.
				shortcutuninstall.WindowStyle = 1;
				shortcutuninstall.IconLocation = System.Environment.SystemDirectory + "\\shell32.dll, 165";
				// /X makes msiexec uninstall the package identified by the braced value.
				shortcutuninstall.Arguments ="/X {A7C66974-8601-4E73-837C-31065791E5D8}";
				shortcutuninstall.Save();
					
			}
			catch(System.Runtime.InteropServices.COMException e)
			{
				WriteLog(e.Message.Trim());
			}
		}

		private string RetHttpUrl()
		{
			String appid = Context.Parameters["AppID"].ToString();
			WriteLog(appid);
			string newhttpurl="http://localhost:7756/ApplicationDetails.aspx?AppID="+appid;
			System.Net.WebRequest request=System.Net.WebRequest.Create(newhttpurl);
			request.Credentials=System.Net.CredentialCache.DefaultCredentials;
			System.Net.HttpWebResponse response=(System.Net.HttpWebResponse)request.GetResponse();
			System.IO.Stream resdatastream=response.GetResponseStream();
			System.IO.StreamReader reader=new System.IO.StreamReader(resdatastream);
			string htmlstring=reader.ReadToEnd();
			reader.Close();
			response.Close();
			int boxpos=htmlstring.ToLower().IndexOf("porttextbox");
			string boxhtml=htmlstring.ToLower().Substring(boxpos);
			int valuepos=boxhtml.IndexOf("value=\"");
			// The +7 skips the seven characters of value=" so sport starts at the port digits.
			string sport=boxhtml.Substring(valuepos+7);
			int quotepos=sport.IndexOf("\"");
			string port=sport.Substring(0,quotepos);
			newhttpurl="http://localhost:"+port;
			WriteLog(newhttpurl);
			return newhttpurl;
		}

		/// <summary>
		/// SoftName must be supplied; it names the .url shortcut files that are created and later
		/// removed.
		/// </summary>
		private string GetProductName()
		{
			return(Context.Parameters["SoftName"].ToString());
		}

		/// <summary>
		/// Connects to master with Windows authentication and makes sure the database folder
		/// exists. It restores the backup from that folder, grants the network service account
		/// owner rights, and then runs fixed customisation batches plus any CustomerSql. Exceptions
		/// are not caught here and reach Install.
		/// </summary>
		private void InstallDateBase()
		{

			SqlConnection PubConn=new SqlConnection();
            String DBName=appname;
            String ConnectionString="data source="+instancename+";database=master;integrated security=SSPI;";
			String installdir = Context.Parameters["AppLocation"].ToString();
			String dbdir =installdir+"\\database";
			// Collapses a doubled separator. Example: AppLocation "C:\site\" gives
			// "C:\site\\database", which becomes "C:\site\database".
			dbdir=dbdir.Replace("\\\\","\\");
			if (!(System.IO.Directory.Exists(dbdir)))
			{
				System.IO.Directory.CreateDirectory(dbdir);
			}
            //数据路径
			String sqldbdir=dbdir.Replace("'","''");

			// The path was quote-doubled beforehand, so a folder such as C:\O'Brien\ stays inside
			// the SQL literal. Any existing database of the same name is dropped first. MOVE
			// relocates the backup's logical files test_dat and test_log to appname.mdf and
			// appname.ldf, so the backup must contain those logical names.
			String installsql="if exists(Select * From Master.dbo.SysDatabases where name = '"+DBName+ "') begin drop database "+DBName
				+" end  RESTORE DATABASE "+ DBName +" FROM DISK = '"+sqldbdir+"\\magicjxc.bak'"
                +"  WITH MOVE 'test_dat' TO '"+sqldbdir+"\\"+DBName+".mdf',  MOVE 'test_log' TO '"+sqldbdir+"\\"+DBName+".ldf',REPLACE ";
			WriteLog(installsql);
		
			SqlCommand PubSqlCmd=new SqlCommand(installsql,PubConn);
			// Setting the connection string after building the command is enough, because the
			// connection is only opened inside the try block.
			PubConn.ConnectionString=ConnectionString;
			try
			{
				PubSqlCmd.Connection.Open();
				// CommandTimeout is in seconds; the large value lets a long restore finish. It
				// also applies to the later batches, which reuse this command object.
				PubSqlCmd.CommandTimeout=1000000;
				PubSqlCmd.ExecuteNonQuery();
				// This batch must follow the restore because its "use" statement needs the
				// restored database. It creates a login for NETWORK SERVICE, sets its default
				// database to master, adds it as a user of the new database and puts it in
				// db_owner.
				installsql="use master exec sp_grantlogin N'NT AUTHORITY\\NETWORK SERVICE' exec sp_defaultdb N'NT AUTHORITY\\NETWORK SERVICE', N'master' use "+DBName+" exec sp_grantdbaccess N'NT AUTHORITY\\NETWORK SERVICE' exec sp_addrolemember N'db_owner', N'NT AUTHORITY\\NETWORK SERVICE' ";
				PubSqlCmd.CommandText=installsql;
				PubSqlCmd.ExecuteNonQuery();
				// These fixed batches adjust application metadata in the restored database. They
				// disable the listed menu entries, delete some to-do rows, set list filters,
				// rename Chinese captions and transaction types, change column order and sort
				// flags, and drop one trigger.
				String menumodify="update menumaster set menustat=0 where menuid in ('8b','5bi','5bf','62c','636','6{','66','6z2','78','79','312','313','314','322','325','326','327','77','5bh','38','62b','37','321','323','60','62e','633','76','515','11','12','13','14','15','18','51:','31','32','35','20','5c','5b2','5ba','5b6','5b4','5b1','5bb','5be','61','62','631','517','8j','8f','64','637','635','75','74','5d','5b','54','1','50','58') delete  from todolist where todomenuid in ('482','42','481','412','12','152','151','112')";
				String paraviews="update obe set gfilter='parano not in (''01'',''02'',''05'',''06'',''08'',''10'',''35'',''40'',''43'',''45'',''42'',''21'',''24'',''34'',''36'',''13'',''14'',''03'',''04'',''07'',''09'',''12'',''23'',''29'',''32'',''33'',''28'')' where menuid='81' and objectname='paraviewmanager'";
				String objser="update obe set gfilter='objectcode not in (''soreceipt'',''laborticket'',''so'',''so1'',''soin'',''flow'',''po'',''poreceipt'',''rp'',''acp'',''cacr'',''co'',''inv'',''rcp'',''ro'',''rtp'',''stockreceipt'')',gorder='',listlines='' where menuid='8d' and objectname='objsermanager'";
				String tablename="update menumaster set menudesc='出库单' where menuid='39' update menumaster set menudesc='入库单' where menuid='3a' update menumaster set menudesc='出库单维护' where menuid='3c' update menumaster set menudesc='入库单维护' where menuid='3d' UPDATE objdes SET  OBJECTNAME ='入库单' WHERE 1=1 AND objectcode='inreceipt' AND lang='cn' UPDATE objdes SET  OBJECTNAME ='入库单查询' WHERE 1=1 AND objectcode='inreceiptinquiry' AND lang='cn' UPDATE objdes SET OBJECTNAME ='入库单列表' WHERE 1=1 AND objectcode='inreceiptmanager' AND lang='cn' UPDATE objdes SET OBJECTNAME ='出库单' WHERE 1=1 AND objectcode='outreceipt' AND lang='cn' UPDATE objdes SET OBJECTNAME ='出库单查询' WHERE 1=1 AND objectcode='outreceiptinquiry' AND lang='cn' UPDATE objdes SET OBJECTNAME ='出库单列表' WHERE 1=1 AND objectcode='outreceiptmanager' AND lang='cn' UPDATE obdsys SET  ORDERBY ='0' WHERE 1=1 AND menuid='55' AND objectname='iwm' AND entityname='iwm' AND showcolumn='mrpable' UPDATE obdsys SET  ORDERBY ='0' WHERE 1=1 AND menuid='55' AND objectname='iwm' AND entityname='iwm' AND showcolumn='available' UPDATE obdsys SET  SORTBY ='0' WHERE 1=1 AND menuid='55' AND objectname='iwmmanager' AND entityname='iwm' AND showcolumn='mrpable' UPDATE obdsys SET SORTBY ='0' WHERE 1=1 AND menuid='55' AND objectname='iwmmanager' AND entityname='iwm' AND showcolumn='available' UPDATE ttype SET TTYPE ='B', TTYPEDESC ='销售出库', NEGATIVE ='1', EXT1FLAG ='0', EXT2FLAG ='1', EXT3FLAG ='0', EXT4FLAG ='0', EXT5FLAG ='0',EXT6FLAG='0' WHERE 1=1 AND ttype='B' UPDATE ttype SET TTYPE ='P', TTYPEDESC ='采购入库', NEGATIVE ='0', EXT1FLAG ='1', EXT2FLAG ='0', EXT3FLAG ='0', EXT4FLAG ='0', EXT5FLAG ='0',EXT6FLAG='0' WHERE 1=1 AND ttype='P' UPDATE ttype SET TTYPE ='X', TTYPEDESC ='退货', NEGATIVE ='0', EXT1FLAG ='0', EXT2FLAG ='1', EXT3FLAG ='0', EXT4FLAG ='0', EXT5FLAG ='0',EXT6FLAG='0' WHERE 1=1 AND ttype='X' UPDATE ttype SET TTYPE ='XV', TTYPEDESC ='采购退货', NEGATIVE ='1', EXT1FLAG ='1', EXT2FLAG ='0', EXT3FLAG ='0', EXT4FLAG ='0', EXT5FLAG ='0',EXT6FLAG='0' WHERE 1=1 AND ttype='XV' UPDATE obdsys SET  ORDERBY ='0',SORTBY ='0' WHERE 1=1 AND menuid='513' AND objectname='iclas' AND entityname='iclas' AND showcolumn='imeiflag' UPDATE obdsys SET SORTBY ='0' WHERE 1=1 AND menuid='513' AND objectname='iclasmanager' AND entityname='iclas' AND showcolumn='imeiflag' DELETE FROM objser WHERE 1=1 AND objectcode='ls' UPDATE objser SET  REPORTTITLE ='入库单' WHERE 1=1 AND objectcode='inreceipt' UPDATE objser SET  REPORTTITLE ='出库单' WHERE 1=1 AND objectcode='outreceipt' UPDATE gridtitlesys SET FROMCONDITION ='where negative=1' WHERE 1=1 AND tablename='outreceipt' AND columnname='ttype' AND lang='cn' UPDATE gridtitlesys SET FROMCONDITION ='where ttype<>''T'' and negative=0' WHERE 1=1 AND tablename='inreceipt' AND columnname='ttype' AND lang='cn' update todolist set inactive=1 where todono in (9,91,92) delete from news where serialcolumn<>9 UPDATE obdsys SET  SORTBY ='0' WHERE 1=1 AND menuid='632' AND objectname='onhandwithinspectmanager' AND entityname='onhandwithinspect' AND showcolumn='inqty' UPDATE obdsys SET  SORTBY ='7' WHERE 1=1 AND menuid='632' AND objectname='onhandwithinspectmanager' AND entityname='onhandwithinspect' AND showcolumn='onhand'  update oba set orderby=0 where menuid='8l' and actiontype='49' drop trigger insith";
				String obdsys="UPDATE obdsys SET SORTBY ='7' WHERE 1=1 AND menuid='39' AND objectname='outreceipt' AND entityname='outreceiptdetail' AND showcolumn='price' UPDATE obdsys SET SORTBY ='8', REVISEFLAG ='0' WHERE 1=1 AND menuid='39' AND objectname='outreceipt' AND entityname='outreceiptdetail' AND showcolumn='amount' UPDATE obdsys SET SORTBY ='0' WHERE 1=1 AND menuid='634' AND objectname='ithmanager' AND entityname='ith1' AND showcolumn='period' UPDATE obdsys SET  ORDERBY ='0' WHERE 1=1 AND menuid='634' AND objectname='ithinquiry' AND entityname='ithinquiry' AND showcolumn='period' UPDATE obdsys SET SORTBY ='7' WHERE 1=1 AND menuid='634' AND objectname='ithmanager' AND entityname='ith1' AND showcolumn='price' UPDATE obdsys SET SORTBY ='8' WHERE 1=1 AND menuid='634' AND objectname='ithmanager' AND entityname='ith1' AND showcolumn='amount' UPDATE obdsys SET SORTBY ='7' WHERE 1=1 AND menuid='3a' AND objectname='inreceipt' AND entityname='inreceiptdetail' AND showcolumn='price' UPDATE obdsys SET  SORTBY ='8', REVISEFLAG ='0' WHERE 1=1 AND menuid='3a' AND objectname='inreceipt' AND entityname='inreceiptdetail' AND showcolumn='amount' UPDATE obdsys SET SORTBY ='7' WHERE 1=1 AND menuid='3c' AND objectname='outreceipt' AND entityname='outreceiptdetail' AND showcolumn='price' UPDATE obdsys SET SORTBY ='8', REVISEFLAG ='0' WHERE 1=1 AND menuid='3c' AND objectname='outreceipt' AND entityname='outreceiptdetail' AND showcolumn='amount' UPDATE obdsys SET  SORTBY ='7' WHERE 1=1 AND menuid='3d' AND objectname='inreceipt' AND entityname='inreceiptdetail' AND showcolumn='price' UPDATE obdsys SET  SORTBY ='8', REVISEFLAG ='0' WHERE 1=1 AND menuid='3d' AND objectname='inreceipt' AND entityname='inreceiptdetail' AND showcolumn='amount' UPDATE obdsys SET SORTBY ='7' WHERE 1=1 AND menuid='34' AND objectname='ts' AND entityname='tsdt' AND showcolumn='price' UPDATE obdsys SET SORTBY ='8', REVISEFLAG ='0' WHERE 1=1 AND menuid='34' AND objectname='ts' AND entityname='tsdt' AND showcolumn='amount' UPDATE obdsys SET SORTBY ='7' WHERE 1=1 AND menuid='3b' AND objectname='ts1' AND entityname='tsdt' AND showcolumn='price' UPDATE obdsys SET SORTBY ='8',  REVISEFLAG ='0' WHERE 1=1 AND menuid='3b' AND objectname='ts1' AND entityname='tsdt' AND showcolumn='amount' update obdsys set orderby='0',sortby='0' where menuid='5a' and showcolumn='supervisor' update obdsys set orderby=0 where menuid='5b7' and showcolumn='hourrate' and entityname='people' and objectname='people' UPDATE gridtitlesys SET FROMCONDITION ='where negative=1' WHERE 1=1 AND tablename='outreceiptinquiry' AND columnname='ttype' AND lang='cn' UPDATE gridtitlesys SET FROMCONDITION ='where ttype<>''T'' and negative=0' WHERE 1=1 AND tablename='inreceiptinquiry' AND columnname='ttype' AND lang='cn'";

				// The leading "use" makes every statement run against the restored database.
				// CustomerSql is appended verbatim; when it is null, concatenation treats it as an
				// empty string.
				installsql="use "+ DBName + " " +menumodify + " "
					+paraviews + " "+objser+" " + tablename + " " + obdsys + " " + Context.Parameters["CustomerSql"];
				PubSqlCmd.CommandText= installsql;
				PubSqlCmd.ExecuteNonQuery();
			}
			finally
			{
				// Disposing in the finally block closes the connection even when a batch throws.
				PubConn.Dispose();
			}
		}
		/// <summary>
		/// Drops the database named by appname on the same instance. DROP DATABASE raises an error
		/// if that database does not exist.
		/// </summary>
		private void UnInstallDateBase()
		{
			SqlConnection PubConn=new SqlConnection();
			String DBName=appname;
			String ConnectionString="data source="+instancename+";database=master;integrated security=SSPI;";
			string dropsql = "DROP DATABASE " + DBName;
			SqlCommand PubSqlCmd=new SqlCommand(dropsql,PubConn);
			PubConn.ConnectionString=ConnectionString;
			try
			{
				PubSqlCmd.Connection.Open();
				PubSqlCmd.CommandTimeout=1000000;
				PubSqlCmd.ExecuteNonQuery();
			}
			finally
			{
				PubConn.Dispose();
			}
		}
				/// <summary>
			/// Override Install method of Installer class.
		/// </summary>
		/// <param name="stateSaver">
		/// An IDictionary used to save information needed to perform a commit, rollback,
		/// or uninstall operation.
		/// </param>
		public override void Install(System.Collections.IDictionary stateSaver)	
		{
			
			// The admin check runs before any other work. Throwing here makes the setup fail, and
			// the log write beforehand already requires AppLocation.
			if(!IsAdministrator())
			{
				WriteLog("没有系统管理员权限，无法安装！");
				throw new System.ApplicationException("没有系统管理员权限，无法安装！");
			}
			
			// The steps run in sequence, and an exception stops all later steps. Only COMException
			// is converted into a logged ApplicationException; other exception types, such as SQL,
			// IO or web errors, propagate unchanged.
			try
			{
                WriteLog("prepareinstall ok!");
                base.Install(stateSaver);
				WriteLog("baseinstall ok!");
				WriteLog(Context.Parameters["AppLocation"].ToString());
				WriteLog(Context.Parameters["AppID"].ToString());
				InstallDateBase();
				WriteLog("installdatabase ok!");
				UpdateRegistry();
				WriteLog("updateregistry ok!");
				CreateShortcut();
				WriteLog("createshortcut ok!");
				ReviseWebConfig();
				WriteLog("revisewebconfig ok!");
				ReviseOther();
				WriteLog("install complete!");
			}
			catch (System.Runtime.InteropServices.COMException e)
			{
				WriteLog(e.Message.Trim());
			throw new System.ApplicationException("安装失败！");
			}
		}
		/// <summary>
		/// Sets the domain's principal policy so that Thread.CurrentPrincipal is a WindowsPrincipal
		/// for the running user, then tests whether that user is in the built-in Administrators
		/// group. The policy change affects the whole application domain.
		/// </summary>
		public static bool IsAdministrator()
		{
			AppDomain ad = Thread.GetDomain();
			ad.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
			WindowsPrincipal wp = (WindowsPrincipal)Thread.CurrentPrincipal;
			return wp.IsInRole(WindowsBuiltInRole.Administrator);
		}

		/// <summary>
		/// The base uninstall runs first, then the shortcuts are deleted; the registry values,
		/// web.config and database are not touched here.
		/// </summary>
		public override void  Uninstall(System.Collections.IDictionary stateSaver)
		{
			base.Uninstall(stateSaver);
			RemoveShortcut();
		}

		public override void Commit(IDictionary stateSaver)
		{
			base.Commit(stateSaver);
		}

		public override void Rollback(IDictionary stateSaver)
		{
			// Removes any shortcuts that Install may have created before it failed.
			base.Rollback(stateSaver);
			RemoveShortcut();
		}
		 
		/// <summary>
		/// Runs net.exe without a window to add the ASPNET account to the local Administrators
		/// group, and waits for it to exit.
		/// </summary>
		private void SetAspNettoAdministrators()
		{ 
			Process p=new Process();
			p.StartInfo.WorkingDirectory=Directory.GetCurrentDirectory();
			p.StartInfo.FileName="net.exe";
			p.StartInfo.UseShellExecute=false;
			p.StartInfo.RedirectStandardError=true;
			p.StartInfo.RedirectStandardInput=true;
			p.StartInfo.RedirectStandardOutput=true;
			p.StartInfo.CreateNoWindow=true;
			p.StartInfo.Arguments=" localgroup administrators ASPNET /ADD";
			p.Start();
			p.WaitForExit();
			p.Close();
		}
	
		/// <summary>
		/// Starts the IIS and SQL Server services with net start and then registers ASP.NET with
		/// aspnet_regiis -i. One Process object is reused: each Start after WaitForExit launches a
		/// new process using the updated StartInfo.
		/// </summary>
		private void PrepareInstall()
		{
			//启动iis
			Process p=new Process();
			p.StartInfo.WorkingDirectory=Directory.GetCurrentDirectory();
			p.StartInfo.FileName="net.exe";
			p.StartInfo.UseShellExecute=false;
			p.StartInfo.RedirectStandardError=true;
			p.StartInfo.RedirectStandardInput=true;
			p.StartInfo.RedirectStandardOutput=true;
			p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			p.StartInfo.Arguments=" start w3svc";
			p.Start();
			p.WaitForExit();
			p.StartInfo.Arguments=" start mssqlserver";
			p.Start();
			p.WaitForExit();
			//注册ASP.NET
			String winp=System.Environment.GetEnvironmentVariable("WINDIR");
			p.StartInfo.FileName=winp+"\\Microsoft.NET\\Framework\\v1.1.4322\\aspnet_regiis.exe";
			p.StartInfo.Arguments=" -i";
			p.Start();
			p.WaitForExit();
			p.Close();
		}
		
		/// <summary>
		/// Appends a line such as "&lt;local time&gt;:installdatabase ok!" to install.log in
		/// AppLocation. The file is opened and closed on each call, so entries already written
		/// survive a later failure.
		/// </summary>
		private void WriteLog(string context)
		{
			//日志记录
			String directory = Context.Parameters["AppLocation"].ToString();
			StreamWriter swLog=new StreamWriter(directory+"install.log",true);
			swLog.WriteLine(System.DateTime.Now.ToString()+":"+context);
			swLog.Close();
		}

		/// <summary>
		/// Creates the component container.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
	}
}
