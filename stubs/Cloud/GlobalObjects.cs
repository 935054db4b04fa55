// Stand-in for the host's global objects: the manufacturer record the content-management service hands out.
using System;

namespace NoahGlobalObjects
{
    public class Manufacturer
    {
        public Guid Guid { get; set; }
        public int Code { get; set; }
        public string Name { get; set; }
    }
}
