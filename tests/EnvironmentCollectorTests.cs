/*
 * Runs EnvironmentCollector.Execute against a temporary folder of tab-separated WMI data and
 * checks the XML it writes: an ENVIRONMENT section with System, User and Current tables of two
 * columns each. A second test checks the exit code when the output path cannot be created.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace fenmeDex.Tests
{
    public class EnvironmentCollectorTests
    {
        [Fact]
        public void Execute_WritesSystemUserAndCurrentTables()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            // Of these four instances the test expects only SysVar in System and only UserVar,
            // keyed to this machine's domain and user, in User; UserVar's value holds markup
            // characters that must round-trip through XML escaping.
            File.WriteAllText(Path.Combine(dir, "Win32_Environment.tsv"),
                "Name\tSystemVariable\tUserName\tVariableValue\n" +
                "SysVar\tTrue\t<SYSTEM>\tsys value\n" +
                "ServiceVar\tFalse\tNT AUTHORITY\\SYSTEM\tservice value\n" +
                "UserVar\tFalse\t" + Environment.UserDomainName + "\\" + Environment.UserName + "\ta & b < c\n" +
                "OtherUserVar\tFalse\tOTHERHOST\\otheruser\tother value\n");
            // ManagementObjectSearcher reads each class's file from the folder this variable
            // names.
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", dir);
            // A process-level variable, looked for among the Current table's rows.
            Environment.SetEnvironmentVariable("FENMEDEX_TEST_VAR", "process value");
            string path = Path.Combine(dir, "environment.xml");

            Assert.Equal(0, EnvironmentCollector.Execute(path));

            XElement section = XDocument.Load(path).Root.Element("Section");
            Assert.Equal("ENVIRONMENT", (string)section.Attribute("Name"));
            XElement[] tables = section.Elements("Table").ToArray();
            Assert.Equal(new[] { "System", "User", "Current" }, tables.Select(t => (string)t.Attribute("Name")));
            Assert.All(tables, t => Assert.Equal("2", (string)t.Attribute("Cols")));
            Assert.Equal(new[] { "SysVar" }, tables[0].Elements("Row").Select(r => (string)r.Attribute("Key")));
            XElement userRow = Assert.Single(tables[1].Elements("Row"));
            Assert.Equal("UserVar", (string)userRow.Attribute("Key"));
            // The value is read from the row's last STR element.
            Assert.Equal("a & b < c", userRow.Elements("STR").Last().Value);
            XElement currentRow = tables[2].Elements("Row").Single(r => (string)r.Attribute("Key") == "FENMEDEX_TEST_VAR");
            Assert.Equal("process value", currentRow.Elements("STR").Last().Value);
        }

        [Fact]
        public void Execute_ReturnsOneWhenFileCannotBeCreated()
        {
            // The GUID folder is never created, so the file cannot be opened and Execute returns
            // 1.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "environment.xml");

            Assert.Equal(1, EnvironmentCollector.Execute(path));
        }
    }
}
