/*
 * Runs one job per invocation, chosen by the first argument. The sort job reorders name=value
 * lines read from standard input. Every other job reads or changes the current user's proxy
 * settings through ProxyUtils and then prints their status and server.
 */
using System;
using System.Collections;
using Microsoft.Win32;

namespace IPChum
{
    /// <summary>
    /// IPChum的示例：每次运行执行一项任务
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            String cmd = args.Length > 0 ? args[0] : "";
            if (cmd == "sort" && args.Length == 3)
            {
                ArrayList entries = new ArrayList();
                Hashtable lines = new Hashtable();
                String line;
                while ((line = Console.ReadLine()) != null)
                {
                    Hashtable entry = new Hashtable();
                    // Each whitespace-separated token splits at its first '=' only, so values may
                    // contain '='; a token without '=' gets an empty value, and a repeated name
                    // keeps its last value.
                    foreach (String pair in line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                    {
                        String[] nameValue = pair.Split(new char[] { '=' }, 2);
                        entry[nameValue[0]] = nameValue.Length > 1 ? nameValue[1] : "";
                    }
                    // Blank lines give empty entries, which are left out and so are not printed.
                    if (entry.Count > 0) entries.Add(entry);
                    // Hashtable uses reference identity for a Hashtable key, so each entry maps
                    // back to its own input line even when two lines hold equal pairs.
                    lines[entry] = line;
                }
                entries.Sort(new MyComparer(args[1], args[2]));
                foreach (Hashtable entry in entries) Console.WriteLine(lines[entry]);
                return;
            }

            // Windows' part: it has this key for every user, and RegUtils never creates keys.
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Connections").Close();
            ProxyUtils proxy = new ProxyUtils();
            if (cmd == "on" && args.Length == 2) proxy.EnableProxy(args[1]);
            else if (cmd == "off" && args.Length == 1) proxy.DisableProxy();
            else if (cmd == "name" && args.Length == 2) proxy.SetProxyName(args[1]);
            else if (cmd != "show" || args.Length != 1)
            {
                Console.WriteLine("usage: on ADDRESS | off | name ADDRESS | show | sort KEY ORDER < entries");
                return;
            }
            // Reached after on, off and name as well as show, so every change command also reports
            // the resulting state.
            Console.WriteLine("status: " + proxy.GetProxyStatus() + ", server: \"" + proxy.GetProxyName() + "\"");
        }
    }
}
