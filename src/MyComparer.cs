/*
 * Orders Hashtable rows by one named entry, ascending for "asc" and descending otherwise by
 * swapping operands. "EliteProxies" groups rows by whether they hold an "Elite" key,
 * "ResponseTime" compares as integers, and other keys compare string values.
 */
using System;
using System.Collections;

namespace IPChum
{
    class MyComparer : IComparer
    {
        private string key;
        /// <summary>
        /// Only the exact value "asc" sorts ascending; null or anything else gives descending.
        /// </summary>
        private string order;
        public MyComparer(string key, string order)
        {
            this.key = key;
            this.order = order;
        }
        public int Compare(Object x, Object y)
        {
            if (key == "EliteProxies")
            {
                if (order == "asc")
                {
                    // Contains tests keys, so any "Elite" entry marks a row elite; elite rows sort
                    // first, and rows in the same group tie.
                    if (((Hashtable)x).Contains("Elite") && ((Hashtable)y).Contains("Elite")) return 0;
                    else if (((Hashtable)x).Contains("Elite")) return -1;
                    else if (((Hashtable)y).Contains("Elite")) return 1;
                    else return 0;
                }
                else
                {
                    if (((Hashtable)x).Contains("Elite") && ((Hashtable)y).Contains("Elite")) return 0;
                    else if (((Hashtable)x).Contains("Elite")) return 1;
                    else if (((Hashtable)y).Contains("Elite")) return -1;
                    else return 0;
                }
            }
            else
            {
                if (order == "asc")
                {
                    if (key == "ResponseTime")
                    {
                        // Parsing makes "20" sort before "100", which string comparison would
                        // reverse.
                        int p = int.Parse((String)((Hashtable)x)[key]);
                        int q = int.Parse((String)((Hashtable)y)[key]);
                        return p.CompareTo(q);
                    }
                    return ((String)((Hashtable)x)[key]).CompareTo((String)((Hashtable)y)[key]);
                }
                else
                {
                    if (key == "ResponseTime")
                    {
                        int p = int.Parse((String)((Hashtable)y)[key]);
                        int q = int.Parse((String)((Hashtable)x)[key]);
                        return p.CompareTo(q);
                    }
                    // Taking y before x reverses the string order.
                    return ((String)((Hashtable)y)[key]).CompareTo((String)((Hashtable)x)[key]);
                }
            }
        }
    }
}
