using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace fenmeDex
{
    class EnvironmentCollector
    {
        /// <summary>
        /// Shared by all collectors. Execute must assign it before any Get method runs.
        /// </summary>
        private static Provider.Util.XmlHelper helper;

        /// <summary>
        /// Get the system-wide environment variables. 
        /// In the returned configurations, the host running it is just local host, as all the system-wide environment variables are applied to the local host only.
        /// </summary>
        /// <returns>Error code</returns>
        private static int GetSystemEnvironmentVariables()
        {
            helper.CreateTable("System");
            // Two columns, matching the two InsertSTR calls made for each row.
            helper.InsertCols(2);

            using ManagementObjectSearcher query = new ManagementObjectSearcher(
                "Select * from Win32_Environment Where SystemVariable=true");
            using ManagementObjectCollection results = query.Get();
            string variableName;
            string variableValue;
            object val;

            //retrieve system-wide environment variables and write them as rows
            foreach (ManagementObject envVar in results)
            {
                val = envVar.Properties["Name"].Value;
                // A null property becomes an empty string, so the row is still written. A variable
                // with no name gets a row keyed by "".
                variableName = val == null ? "" : val.ToString();

                // The row is keyed by the variable name. The same name under different users gives
                // repeated keys in this table.
                helper.CreateRow(variableName);
                helper.InsertSTR("Variable Name", variableName);

                val = envVar.Properties["VariableValue"].Value;
                variableValue = val == null ? "" : val.ToString();

                helper.InsertSTR("Value", variableValue);
                helper.CloseRow();
            }

            helper.CloseTable();
            return 0;
        }  //end of GetSystemEnvironmentVariables

        /// <summary>
        /// Get the environment variables of the current user.
        /// In the returned configurations, the host running it is just local host, as all the user-specific environment variables are applied to the local host only.
        /// </summary>
        /// <returns>Error code</returns>
        private static int GetUserEnvironmentVariables()
        {
            helper.CreateTable("User");
            helper.InsertCols(2);

            // The WQL LIKE pattern skips every variable whose UserName begins with "NT AUTHORITY",
            // such as those of the built-in service accounts.
            string qr = "Select UserName, Name, VariableValue from Win32_Environment Where SystemVariable=false and not UserName like \"NT AUTHORITY%\"";
            OperatingSystem osInfo = System.Environment.OSVersion;
            // Windows 2000 reports version 5.0 and takes the query without the UserName filter, so
            // variables of NT AUTHORITY accounts can appear in the table only there.
            if (osInfo.Version.Major == 5 && osInfo.Version.Minor == 0) //Only for Win2k
            {
                qr = "Select UserName, Name, VariableValue from Win32_Environment Where SystemVariable=false";
            }
            using ManagementObjectSearcher query = new ManagementObjectSearcher(qr);
            using ManagementObjectCollection results = query.Get();


            //retrieve user-specific environment variables and write them as rows
            string variableName;
            string variableValue;
            object val;
            // Other loaded profiles answer the query too; only the current user's rows are kept.
            string currentUser = System.Environment.UserDomainName + "\\" + System.Environment.UserName;

            foreach (ManagementObject envVar in results)
            {
                if (!currentUser.Equals(envVar.Properties["UserName"].Value as string, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                val = envVar.Properties["Name"].Value;
                variableName = val == null ? "" : val.ToString();

                helper.CreateRow(variableName);
                helper.InsertSTR("Variable Name", variableName);

                val = envVar.Properties["VariableValue"].Value;
                variableValue = val == null ? "" : val.ToString();

                helper.InsertSTR("Value", variableValue);
                helper.CloseRow();
            }

            helper.CloseTable();
            return 0;
        }  //end of GetUserEnvironmentVariables

        /// <summary>
        /// Get the environment varirables of the machine and the current user. 
        /// In the case that a variable was defined for both the machine and the user, the user variable assignment wins. 
        /// In the returned configurations, the host running it is just local host, as all the environment variables are applied to the local host only.
        /// </summary>
        /// <returns>Error code</returns>
        private static int GetCurrentEnvironmentVariables()
        {
            helper.CreateTable("Current");
            helper.InsertCols(2);

            //retrieve the environment variables of the current process and write them as rows
            string variableName;
            string variableValue;
            object val;

            System.Collections.IDictionary environmentVariables = System.Environment.GetEnvironmentVariables();
            // This reads the current process's block, already merged from machine and user values
            // when the process started, so later registry changes are not seen.
            foreach (System.Collections.DictionaryEntry env in environmentVariables)
            {                 
                val = env.Key; 
                variableName = val == null ? "" : val.ToString();

                helper.CreateRow(variableName);
                helper.InsertSTR("Variable Name", variableName);

                val = env.Value;
                variableValue = val == null ? "" : val.ToString();

                helper.InsertSTR("Value", variableValue);
                helper.CloseRow();
            }

            helper.CloseTable();
            return 0;
        }  //end of GetCurrentEnvironmentVariables

		public static int Execute(string path)
		{            			
		    try 
			{
                helper = new Provider.Util.XmlHelper();
				if((helper.CreateXml(path)) != 0)   //error
				{
                        return 1;
				}
				// All three tables are written inside this one section, and CloseSection must
				// follow them.
				helper.CreateSection("ENVIRONMENT");

                // The return codes of the three collectors are ignored; only an exception turns
                // the result into 1. This call order fixes the order of the System, User and
                // Current tables in the section.
                GetSystemEnvironmentVariables();

                GetUserEnvironmentVariables();

                GetCurrentEnvironmentVariables();

				helper.CloseSection();
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				Console.WriteLine(ex.StackTrace);
				return 1;
			}
			finally
			{
				// This runs on every exit path, including the early return after a failed
				// CreateXml, so CloseXml must cope with a file that was never opened.
				helper.CloseXml();
			}
			return 0;
		}  //end of Execute
    }
}
