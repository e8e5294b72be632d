using System;

namespace fenmeDex
{
    class Program
    {
        /// <summary>
        /// Writes the environment variables to the XML file named by the one argument.
        /// </summary>
        /// <returns>Exit code: 0, or 1 on error or without an argument</returns>
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: fenmeDex <output.xml>");
                return 1;
            }
            return EnvironmentCollector.Execute(args[0]);
        }
    }
}
