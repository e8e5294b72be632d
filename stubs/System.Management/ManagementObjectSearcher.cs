// Stand-in for WMI (System.Management) on machines without it. It answers WQL queries from a
// plain store: the folder named by WMI_REPOSITORY, else wmi beside the program, holding one
// tab-separated file per class (<Class>.tsv), property names on the first line, one instance a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        /// <summary>
        /// Reads the class named after FROM and keeps the instances that meet the WHERE clause.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            Match m = Regex.Match(query, @"\bfrom\s+(\w+)(?:\s+where\s+(.*))?$", RegexOptions.IgnoreCase);
            string folder = Environment.GetEnvironmentVariable("WMI_REPOSITORY")
                ?? Path.Combine(AppContext.BaseDirectory, "wmi");
            string[] lines = File.ReadAllLines(Path.Combine(folder, m.Groups[1].Value + ".tsv"));
            string[] names = lines[0].Split('\t');
            string[] conditions = m.Groups[2].Success
                ? Regex.Split(m.Groups[2].Value, @"\s+and\s+", RegexOptions.IgnoreCase) : new string[0];

            ManagementObjectCollection result = new ManagementObjectCollection();
            for (int i = 1; i < lines.Length; i++)
            {
                ManagementObject o = new ManagementObject();
                string[] values = lines[i].Split('\t');
                for (int j = 0; j < names.Length; j++)
                {
                    o.Properties[names[j]] = new PropertyData { Value = values[j] };
                }
                if (Array.TrueForAll(conditions, c => Meets(o, c)))
                {
                    result.Add(o);
                }
            }
            return result;
        }

        /// <summary>
        /// One condition: [not] Property=value or [not] Property like "pattern" (% for any run).
        /// </summary>
        private static bool Meets(ManagementObject o, string condition)
        {
            Match m = Regex.Match(condition.Trim(), @"^(not\s+)?(\w+)\s*(=|\s+like\s+)\s*(.*)$", RegexOptions.IgnoreCase);
            string actual = (string)o.Properties[m.Groups[2].Value].Value;
            string wanted = m.Groups[4].Value.Trim().Trim('"', '\'');
            bool met = m.Groups[3].Value == "="
                ? string.Equals(actual, wanted, StringComparison.OrdinalIgnoreCase)
                : Regex.IsMatch(actual, "^" + Regex.Escape(wanted).Replace("%", ".*") + "$",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return met != m.Groups[1].Success;
        }

        /// <summary>
        /// The stand-in holds nothing open.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        /// <summary>
        /// Property names are matched case-insensitively, as WMI does.
        /// </summary>
        public Dictionary<string, PropertyData> Properties { get; } =
            new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);
    }

    public class PropertyData
    {
        public object Value { get; set; }
    }
}
