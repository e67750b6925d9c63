// Stand-in for the FIO client library and the SOAP file service behind it: the service cannot be
// reached here, so each file written is stored in the folder named by the setting FIO_DIR
// (a folder fio in the system's temporary folder when unset). The url is never called.
using System;
using System.IO;

namespace FIO
{
    public class clsFIO
    {
        private string m_sUrl;
        private Enums.SoapType m_eSoapType;

        public clsFIO(string sUrl, Enums.SoapType eSoapType)
        {
            m_sUrl = sUrl;
            m_eSoapType = eSoapType;
        }

        public void Write(bool bOverwrite, string sFileName, byte[] data)
        {
            string sDir = Environment.GetEnvironmentVariable("FIO_DIR");
            if (string.IsNullOrEmpty(sDir))
                sDir = Path.Combine(Path.GetTempPath(), "fio");

            Directory.CreateDirectory(sDir);
            using (FileStream oStream = new FileStream(Path.Combine(sDir, sFileName), bOverwrite ? FileMode.Create : FileMode.CreateNew))
            {
                oStream.Write(data, 0, data.Length);
            }
        }
    }

    public class Enums
    {
        public enum SoapType
        {
            ESoap
        }
    }

    public class Resource
    {
        public class String
        {
            public static int ApplicationName;
            public static int Hello;
        }
    }
}
