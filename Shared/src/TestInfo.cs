/*
 * Holds a test's name, numeric type and version string, with no behaviour.
 */
using System;
using System.Management;
using System.IO.Ports;

namespace Shared
{
    public class TestInfo
    {
        public string Name;
        public int Type;
        public string Version;
    }
}
