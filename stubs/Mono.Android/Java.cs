// Stand-in for Android's Java types (Java.Lang, Java.IO, Java.Interop): Java.IO works over System.IO.
using System;
using System.IO;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        private object m_oValue;

        public static implicit operator Object(string sValue)
        {
            return sValue == null ? null : new Object { m_oValue = sValue };
        }

        public static explicit operator string(Object oObject)
        {
            return (string)oObject?.m_oValue;
        }

        public static implicit operator Object(Object[] aoValue)
        {
            return aoValue == null ? null : new Object { m_oValue = aoValue };
        }

        public static explicit operator Object[](Object oObject)
        {
            return (Object[])oObject?.m_oValue;
        }

        public virtual void Dispose()
        {
        }

        public override string ToString()
        {
            return m_oValue?.ToString() ?? base.ToString();
        }
    }

    public class Exception : System.Exception
    {
        public Exception(string sMessage) : base(sMessage)
        {
        }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string sMessage) : base(sMessage)
        {
        }
    }

    public class File : Java.Lang.Object
    {
        public File(string sPath)
        {
            AbsolutePath = Path.GetFullPath(sPath);
        }

        public File(File oParent, string sName) : this(Path.Combine(oParent.AbsolutePath, sName))
        {
        }

        public string AbsolutePath { get; }

        public bool Exists()
        {
            return System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);
        }

        public bool Mkdirs()
        {
            return !Exists() && Directory.CreateDirectory(AbsolutePath).Exists;
        }

        /// <summary>
        /// Deletes files only and returns false for a directory, which Java's File.delete removes
        /// when it is empty.
        /// </summary>
        public bool Delete()
        {
            if (!System.IO.File.Exists(AbsolutePath))
                return false;
            System.IO.File.Delete(AbsolutePath);
            return true;
        }

        /// <summary>
        /// Moves files only, replacing any file already at the destination. Java's renameTo can
        /// also rename directories.
        /// </summary>
        public bool RenameTo(File oDest)
        {
            if (!System.IO.File.Exists(AbsolutePath))
                return false;
            System.IO.File.Move(AbsolutePath, oDest.AbsolutePath, true);
            return true;
        }
    }

    public class FileOutputStream : Java.Lang.Object
    {
        private FileStream m_oStream;

        public FileOutputStream(string sPath)
        {
            m_oStream = new FileStream(sPath, FileMode.Create, FileAccess.Write);
        }

        public void Write(byte[] data)
        {
            m_oStream.Write(data, 0, data.Length);
        }

        public void Close()
        {
            m_oStream.Dispose();
        }
    }

    public class RandomAccessFile : Java.Lang.Object
    {
        private FileStream m_oStream;

        public RandomAccessFile(File oFile, string sMode)
        {
            m_oStream = new FileStream(oFile.AbsolutePath, sMode == "r" ? FileMode.Open : FileMode.OpenOrCreate, sMode == "r" ? FileAccess.Read : FileAccess.ReadWrite);
        }

        public long Length()
        {
            return m_oStream.Length;
        }

        public void ReadFully(byte[] data)
        {
            m_oStream.ReadExactly(data, 0, data.Length);
        }

        public void Close()
        {
            m_oStream.Dispose();
        }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string sName)
        {
            Name = sName;
        }

        public string Name { get; }
    }
}

namespace Java.Text
{
    public class SimpleDateFormat
    {
    }
}

namespace Java.Util
{
    public class Date
    {
    }
}
