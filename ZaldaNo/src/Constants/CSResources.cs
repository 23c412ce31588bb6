using System;
using System.IO;

namespace ZaldaNo.Constants
{
    class CSResources
    {
        // The last reply of the router server, kept beside the program.
        public static readonly string FILE_XML_TEMP = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RouterTemp.xml");
    }
}
