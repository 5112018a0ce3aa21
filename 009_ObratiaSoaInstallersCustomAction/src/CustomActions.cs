/*
 * Windows Installer custom actions that inspect the machine and prepare a SQL Server database
 * during setup, passing results back through session properties. Most of the actions read the
 * registry, query the master database or check for files, and set properties such as
 * SQL_INSTANCE_PRESENT, VANTAGE_DB_INSTALLED and OldDatabaseFound for installer conditions to
 * test. SetDatabaseParams joins the connection settings into one ';'-separated string, and
 * AttachVantageDatabase expects exactly that six-field layout in CustomActionData.
 * AttachVantageDatabase attaches the .mdf and .LDF files, enables CLR on the server and then calls
 * RestartVantageDatabaseService, so a failed restart also fails the attach.
 */
using System;

using System.Threading;
using System.IO;
using System.ServiceProcess;
using System.Data.SqlClient;

using System.Diagnostics;

using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;

namespace Obratia.Soa.Installers.CustomActions
{
    public class CustomActions
    {
        [CustomAction]
		public static ActionResult GetBonjourVersion( Session session )
		{
			session.Log( "Checking for Bonjour version" );
			try
			{
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Apple Inc.\Bonjour");

				if ( key != null )
				{
					// Check the version
					Version v = new Version( key.GetValue( "Version" ).ToString() );
					session["BONJOUR_VERSION_MAJOR"	   ] = v.Major.ToString();
					session["BONJOUR_VERSION_MINOR"	   ] = v.Minor.ToString();
					session["BONJOUR_VERSION_BUILD"	   ] = v.Build.ToString();
					session["BONJOUR_VERSION_REVISION" ] = v.Revision.ToString();
    				session.Log
					(
						"BONJOUR_VERSION_MAJOR = " + session["BONJOUR_VERSION_MAJOR"    ] +
						"; BONJOUR_VERSION_MINOR = " + session["BONJOUR_VERSION_MINOR"    ] +
						"; BONJOUR_VERSION_BUILD = " + session["BONJOUR_VERSION_BUILD"    ] +
						"; BONJOUR_VERSION_REVISION = " + session["BONJOUR_VERSION_REVISION" ]
					);
				}
			}
			catch ( Exception e )
			{
				session.Log(e.StackTrace);
			}

			return ActionResult.Success;
		}

        /// <summary>
        /// Copies the raw Version string, unparsed, into QUICKTIME_VERSION. As with the version
        /// check above, a missing key leaves the property unset, and any exception is logged
        /// without failing the install.
        /// </summary>
        [CustomAction]
        public static ActionResult GetQuickTimeVersion(Session session) 
		{
			session.Log("Checking for QuickTime version");
			try
			{
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Apple Computer, Inc.\QuickTime");
				if ( key != null )
				{
					session ["QUICKTIME_VERSION"] = key.GetValue( "Version" ).ToString();
				}
			}
			catch ( Exception e )
			{
				session.Log(e.StackTrace);
			}

            return ActionResult.Success;
        }

        /// <summary>
        /// Sets SQL_INSTANCE_PRESENT when the named instance's registry key exists, then looks in
        /// master for a database named by SQLDATABASE, connecting with the SQLSERVER, SQLINSTANCE,
        /// SQLUSER and SQLPASSWORD properties. Connection and query errors are only logged, so the
        /// action returns Success whether or not VANTAGE_DB_INSTALLED gets set.
        /// </summary>
        [CustomAction]
        public static ActionResult CheckForVantageDB(Session session)
        {
            session.Log("Begin CheckForVantageDB");
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\VANTAGE");

            if (key != null)
            {
                session.Log("'VANTAGE' SQL instance found.");
                session["SQL_INSTANCE_PRESENT"] = "True";
                String connStr =
                    "Server=" + session["SQLSERVER"] + "\\" + session["SQLINSTANCE"] + ";" +
                    "User ID=" + session["SQLUSER"] + ";" +
                    "Password=" + session["SQLPASSWORD"] + ";" +
                    "database=master";

                SqlConnection conn = new SqlConnection(connStr);

                try
                {
                    conn.Open();

                    SqlCommand cmd = new SqlCommand("SELECT name FROM master.dbo.sysdatabases WHERE name = @name", conn);
                    cmd.Parameters.AddWithValue("@name", session["SQLDATABASE"]);

                    // ExecuteScalar yields null when no row matches, so any non-null result means
                    // the database name is present.
                    if (cmd.ExecuteScalar() != null)
                    {
                        session.Log("'Vantage' database found attached to 'VANTAGE' SQL instance");
                        session["VANTAGE_DB_INSTALLED"] = "True";
                    }
                    else
                    {
                        session.Log("'VANTAGE' SQL instance has no 'Vantage' database present.");
                    }
                }
                catch (Exception e)
                {
                    session.Log(e.ToString());
                }
                finally
                {
                    // A failed Open leaves the connection closed, so Close runs only when the
                    // connection actually opened.
                    if (conn.State == System.Data.ConnectionState.Open)
                        conn.Close();
                }

            }
            else
            {
                session.Log("Vantage SQL instance NOT installed.");
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult CheckForDatabaseFiles(Session session)
        {
            // DATABASEDIR is joined without a separator, so it must already end in one: "C:\Data\"
            // gives "C:\Data\Vantage.mdf". Either file on its own is enough to count as an old
            // database.
            String vantageDbFile = session["DATABASEDIR"] + "Vantage.mdf";
            String vantageLogFile = session["DATABASEDIR"] + "Vantage_log.LDF";

            if (File.Exists(vantageDbFile) || File.Exists(vantageLogFile))
            {
                session["OldDatabaseFound"] = "1";
            }
            else
            {
                // Setting a Windows Installer property to the empty string removes it, so
                // conditions that test OldDatabaseFound see it as unset.
                session["OldDatabaseFound"] = "";
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult AttachVantageDatabase(Session session) 
        {
            session.Log("Starting custom action AttachVantageDatabase");
            // tokenized custom action data
            string actionData = session["CustomActionData"];
            // Fields arrive in the order SetDatabaseParams writes them. A value that itself
            // contains ';', such as a password, adds an extra field and makes the count check
            // below fail.
            string[] actionDataValues = actionData.Split(';');

            if (actionDataValues.Length != 6)
            {
                session.Log("Wrong number of arguments expected: got " + actionDataValues.Length + ". Expecting 6");
                return ActionResult.Failure;
            }

            String dbServer   = actionDataValues[0];
            String dbInstance = actionDataValues[1];
            String dbName     = actionDataValues[2];
            String dbUsername = actionDataValues[3];
            String dbPassword = actionDataValues[4];
            String dbPath     = actionDataValues[5];

            String connStr =
                "Server=" + dbServer + "\\" + dbInstance + ";" +
                "User ID=" + dbUsername + ";" +
                "Password=" + dbPassword + ";" +
                "database=master";

            SqlConnection conn = new SqlConnection(connStr);

            string dbFile = dbPath + "Vantage.mdf";
            string logFile = dbPath + "Vantage_log.LDF";

            // Brackets the name and doubles any ']', so "a]b" becomes "[a]]b]". Single quotes in
            // the file paths are doubled in the same way inside the N'...' literals.
            string quotedDbName = "[" + dbName.Replace("]", "]]") + "]";

            String sqlCommand = "CREATE DATABASE " + quotedDbName + " ON ( FILENAME = N'" + dbFile.Replace("'", "''") + "' ), ( FILENAME = N'" + logFile.Replace("'", "''") + "' )FOR ATTACH";

            try
            {
                conn.Open();
                session.Log("attaching database from: (" + dbFile + ", " + logFile + ")");
                SqlCommand cmd = new SqlCommand(sqlCommand, conn);
                cmd.ExecuteNonQuery();
                session.Log("Database Successfully Attached");

                cmd = new SqlCommand("USE " + quotedDbName, conn); // After attaching, switch the connection to the vantage db
                cmd.ExecuteNonQuery();

                // Add CLR option system setting
                cmd = new SqlCommand("EXEC sp_configure 'clr enabled', 1", conn);
                cmd.ExecuteNonQuery();

                // sp_configure only stages the server-wide CLR setting; RECONFIGURE makes it take
                // effect.
                cmd = new SqlCommand("RECONFIGURE", conn);
                cmd.ExecuteNonQuery();

                session.Log("Enabled clr");
            }
            catch (Exception e)
            {
                session.Log(e.ToString());
                return ActionResult.Failure;
            }
            finally
            {
                if (conn.State == System.Data.ConnectionState.Open)
                    conn.Close();
            }
            
            // Reached only when every statement succeeded, so the attach result becomes whatever
            // the service restart returns.
            return RestartVantageDatabaseService(session);
        }

        [CustomAction]
        public static ActionResult SetDatabaseParams(Session session) 
        {
            // Packs six properties with ';' in the exact order AttachVantageDatabase unpacks them.
            // A deferred action reads only CustomActionData rather than these properties, which is
            // why they are packed into one string.
            session["DATABASE_PARAMS"] = 
                session["SQLSERVER"] + ";" +
                session["SQLINSTANCE"] + ";" +
                session["SQLDATABASE"] + ";" +
                session["SQLUSER"] + ";" +
                session["SQLPASSWORD"] + ";" +
                session["DATABASEDIR"];
            
            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult SetDirectoryHidden(Session session) 
        {
            // Adds the Hidden attribute to the directory named by CustomActionData, and the OR
            // keeps its other attributes. A missing directory or a failed attribute write returns
            // Failure.
            string dir = session["CustomActionData"];
            DirectoryInfo di = new DirectoryInfo(dir);
            if (!di.Exists)
            {
                session.Log(string.Format("directory '{0}' not found.", dir));
                return ActionResult.Failure;
            }
            try
            {
                di.Attributes |= System.IO.FileAttributes.Hidden;
            }
            catch (Exception)
            {
                session.Log(string.Format("failed to set the hidden flag for '{0}'.", dir));
                return ActionResult.Failure;
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult RestartVantageDatabaseService(Session session)
        {
            session.Log("Stopping Vantage Database service...");
            // Stops and restarts the service within one shared 15000 ms budget: if stopping takes
            // 4000 ms, the start wait gets the remaining 11000 ms. Any exception, including a wait
            // timeout, returns Failure without a log entry.
            ServiceController sc = new ServiceController("SQL Server (VANTAGE)");
            try
            {
                int timeoutms = 15000;
                int startTime = Environment.TickCount;
                TimeSpan t = TimeSpan.FromMilliseconds(timeoutms);

                //Stop the service
                sc.Stop();
                
                //wait for the status
                sc.WaitForStatus(ServiceControllerStatus.Stopped, t);

                session.Log("Service stopped. Restarting...");
                int endTime = Environment.TickCount;
                t = TimeSpan.FromMilliseconds(timeoutms - (endTime - startTime));

                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running, t);
                
                session.Log("Vantage Database service successfully restarted.");
                Thread.Sleep(5000);

                return ActionResult.Success;
            }
            catch
            {
                return ActionResult.Failure;
            }
        }         
    }
}
