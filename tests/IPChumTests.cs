/*
 * Checks ProxyUtils against the registry and MyComparer against hand-built entries. Each test
 * starts from an Internet Settings key that holds only an empty Connections subkey, writes its
 * starting values through Set, calls ProxyUtils, and reads the results back through Get and
 * through ProxyUtils' own getters. The blob tests pin how DefaultConnectionSettings changes. Byte
 * 8 becomes 3 on enable and 1 on disable. The stored address is replaced when it matches the old
 * ProxyServer value and is otherwise left alone. A missing blob is never created.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace IPChum
{
    /// <summary>
    /// Runs the jobs against Mono's registry, which the test run keeps under a fresh HOME. Each test
    /// plays Windows' part: it creates the Internet Settings keys and writes the values it starts from.
    /// </summary>
    public class IPChumTests
    {
        private const String IEKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        private readonly ProxyUtils _proxy = new ProxyUtils();

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test; passing
        /// false lets the delete succeed when the tree is absent.
        /// </summary>
        public IPChumTests()
        {
            Registry.CurrentUser.DeleteSubKeyTree(IEKey, false);
            Registry.CurrentUser.CreateSubKey(IEKey + @"\Connections").Close();
        }

        private static void Set(String key, String name, Object value)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key, true)) k.SetValue(name, value);
        }

        private static Object Get(String key, String name)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key)) return k.GetValue(name);
        }

        /// <summary>Version, counter, flags (byte 8), address length (byte 12), address, bypass length.</summary>
        private static byte[] Blob(String address)
        {
            return new byte[] { 0x46, 0, 0, 0, 5, 0, 0, 0, 1, 0, 0, 0, (byte)address.Length, 0, 0, 0 }
                .Concat(Encoding.ASCII.GetBytes(address)).Concat(new byte[] { 0, 0, 0, 0 }).ToArray();
        }

        [Fact]
        public void EnableProxyReplacesOldAddressInBlob()
        {
            Set(IEKey, "ProxyServer", "1.1.1.1:1");
            Set(IEKey + @"\Connections", "DefaultConnectionSettings", Blob("1.1.1.1:1"));

            _proxy.EnableProxy("10.0.0.2:8080");

            byte[] expected = Blob("10.0.0.2:8080");
            // Blob already writes the new length, 13 for this address, so only the flags byte
            // differs from a fresh Blob.
            expected[8] = 3;
            Assert.Equal(expected, Get(IEKey + @"\Connections", "DefaultConnectionSettings"));
            Assert.Equal(1, Get(IEKey, "ProxyEnable"));
            Assert.Equal(1, _proxy.GetProxyStatus());
            Assert.Equal("10.0.0.2:8080", _proxy.GetProxyName());
        }

        [Fact]
        public void DisableProxySetsFlagAndHidesName()
        {
            Set(IEKey, "ProxyServer", "1.1.1.1:1");
            Set(IEKey, "ProxyEnable", 1);
            byte[] blob = Blob("1.1.1.1:1");
            blob[8] = 3;
            Set(IEKey + @"\Connections", "DefaultConnectionSettings", blob);

            _proxy.DisableProxy();

            blob[8] = 1;
            Assert.Equal(blob, Get(IEKey + @"\Connections", "DefaultConnectionSettings"));
            Assert.Equal(0, Get(IEKey, "ProxyEnable"));
            // ProxyServer keeps the old address, yet GetProxyName reports an empty name once the
            // proxy is off.
            Assert.Equal("", _proxy.GetProxyName());
            Assert.Equal("1.1.1.1:1", Get(IEKey, "ProxyServer"));
        }

        [Fact]
        public void SetProxyNameLeavesProxyOff()
        {
            _proxy.SetProxyName("10.0.0.2:80");

            Assert.Equal("10.0.0.2:80", Get(IEKey, "ProxyServer"));
            // ProxyEnable was never written, so a missing value counts as off.
            Assert.Equal(0, _proxy.GetProxyStatus());
        }

        [Fact]
        public void ShowWithNoValues()
        {
            Assert.Equal(0, _proxy.GetProxyStatus());
            Assert.Equal("", _proxy.GetProxyName());
        }

        [Theory]
        [InlineData("9.9.9.9:9", 29)] // blob without the old address: only byte 8 changes
        [InlineData("1.1.1.1:1", 8)]  // blob shorter than 9 bytes: written back as read
        public void EnableProxyKeepsBlobWithoutOldAddress(String oldAddress, int blobLength)
        {
            Set(IEKey, "ProxyServer", oldAddress);
            // With length 29 the whole blob is used; with 8 it stops just before the flags byte.
            byte[] blob = Blob("1.1.1.1:1").Take(blobLength).ToArray();
            // The clone keeps blob as the expected copy, independent of the array handed to the
            // registry.
            Set(IEKey + @"\Connections", "DefaultConnectionSettings", blob.Clone());

            _proxy.EnableProxy("10.0.0.2:8080");

            if (blobLength > 8) blob[8] = 3;
            Assert.Equal(blob, Get(IEKey + @"\Connections", "DefaultConnectionSettings"));
            Assert.Equal("10.0.0.2:8080", _proxy.GetProxyName());
        }

        [Fact]
        public void EnableAndDisableWithoutBlobWriteNoBlob()
        {
            _proxy.EnableProxy("10.0.0.2:8080");
            Assert.Equal("10.0.0.2:8080", _proxy.GetProxyName());
            _proxy.DisableProxy();
            Assert.Equal(0, _proxy.GetProxyStatus());
            // Neither call creates DefaultConnectionSettings when it was absent.
            Assert.Null(Get(IEKey + @"\Connections", "DefaultConnectionSettings"));

            // Without the Connections key, too, only ProxyServer and ProxyEnable change.
            Registry.CurrentUser.DeleteSubKey(IEKey + @"\Connections");
            _proxy.EnableProxy("10.0.0.3:80");
            Assert.Equal("10.0.0.3:80", _proxy.GetProxyName());
            _proxy.DisableProxy();
            Assert.Equal(0, _proxy.GetProxyStatus());
        }

        private static String Sorted(String key, String order, params Hashtable[] entries)
        {
            Array.Sort(entries, new MyComparer(key, order));
            return String.Join(",", entries.Select(e => (String)e["Name"]));
        }

        private static Hashtable Entry(String name, String time, bool elite)
        {
            Hashtable entry = new Hashtable { { "Name", name }, { "ResponseTime", time } };
            // An entry counts as elite when it has the Elite key, whose value is empty, as a bare
            // token gives in Program's sort input.
            if (elite) entry["Elite"] = "";
            return entry;
        }

        [Fact]
        public void MyComparerSortsByKeyAndOrder()
        {
            Hashtable a = Entry("a", "10", false), b = Entry("b", "9", true), c = Entry("c", "100", false);

            // Times "9", "10" and "100" come out as b,a,c, which is numeric order; as text, "10"
            // and "100" would sort before "9".
            Assert.Equal("b,a,c", Sorted("ResponseTime", "asc", a, b, c));
            Assert.Equal("c,a,b", Sorted("ResponseTime", "desc", a, b, c));
            Assert.Equal("a,b,c", Sorted("Name", "asc", c, a, b));
            Assert.Equal("c,b,a", Sorted("Name", "desc", a, c, b));
            MyComparer eliteFirst = new MyComparer("EliteProxies", "asc"), eliteLast = new MyComparer("EliteProxies", "desc");
            // The EliteProxies key ranks an entry with Elite before one without under asc and
            // after it under desc, and two entries that are alike compare equal.
            Assert.Equal(new[] { -1, 1, 0 }, new[] { eliteFirst.Compare(b, a), eliteFirst.Compare(a, b), eliteFirst.Compare(a, c) });
            Assert.Equal(new[] { 1, -1, 0 }, new[] { eliteLast.Compare(b, a), eliteLast.Compare(a, b), eliteLast.Compare(b, b) });
        }
    }
}
