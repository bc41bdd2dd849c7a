/*
 * File holds one archive entry as parsed from wfs.dll's info string. wfs declares the library's
 * exported functions (cdecl, ANSI strings, bool returned as one byte) and adds managed wrappers
 * over them. The wrappers copy native memory into managed arrays and strings: Get turns a pointer
 * and a size into a byte array, and GetFileIn splits an entry record into a File.
 */
using System;
using System.Runtime.InteropServices;

namespace WFS_Commander
{
    public struct File
    {
        public String name;
        public String path;
        public int size;
        public int packSize;
        public int PosIn;
        /// <summary>
        /// A property, unlike the fields, can be bound by WPF.
        /// </summary>
        public String Имя
        {
            get { return name; }
            set { name = value; }
        }
       
        public File(string name, string path, int size, int packSize, int PosIn)
        {
            this.name = name;
            this.path = path;
            this.size = size;
            this.packSize = packSize;
            this.PosIn = PosIn;
        }
    }

    internal static class wfs
    {
        [DllImport("wfs.dll",CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,SetLastError = true)]
        public static extern void Put(string name, string path, string pathForPack);

        [DllImport("wfs.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern void Add(string name, string path, string pathForPack);

        [DllImport("wfs.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Save(string name, string key);

        [DllImport("wfs.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Load(string name, string key);

        /// <summary>
        /// Native lookup by in-archive path; the size comes back through the ref parameter.
        /// </summary>
        [DllImport("wfs.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern IntPtr Get(string name, ref int size);
        
       
        /// <summary>
        /// The progress timer polls GetProgress, GetCurFileNum and GetCurFileName while a job runs.
        /// </summary>
        [DllImport("wfs.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int GetProgress();

        [DllImport("wfs.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int GetCurFileNum();

        [DllImport("wfs.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern IntPtr GetCurFileName();

        public delegate void pEvent(int progress);

        [DllImport("wfs.dll",SetLastError = true)]
        public static extern int GetFilesCount();

        [DllImport("wfs.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern IntPtr GetFileInfo(int num);

        /// <summary>
        /// A size of 0 yields null, so a name not in the archive and an empty entry look the same
        /// to callers. Otherwise the bytes are read one at a time from the native pointer into a
        /// new array.
        /// </summary>
        static public byte[] Get(string name)
        {
            int size = 0;
            IntPtr ptr = Get(name, ref size);
            if (size != 0)
            {
                Byte[] array = new Byte[size];
                for (int i = 0; i < size; i++)
                    array[i] = Marshal.ReadByte(ptr, i);
                return array;
            }
                return null;
        }

        static public String GetCFileName()
        {
            IntPtr ptr = GetCurFileName();
            return Marshal.PtrToStringAnsi(ptr);
        }

        static public String GetFileInf(int num)
        {
            IntPtr ptr = GetFileInfo(num);
            // The info string is ANSI, as GetFileIn reads it.
            return Marshal.PtrToStringAnsi(ptr);
        }

       /// <summary>
       /// Splits a record of five '?'-separated fields: name, path, size, packed size and position,
       /// the last one running to the end of the string. For example, a.txt?\docs\a.txt?120?80?3
       /// gives size 120, packed size 80 and position 3. A missing separator makes IndexOf return
       /// -1, and Substring then throws.
       /// </summary>
       static public File GetFileIn(int num)
        {
            int pos = 0;
            int lastPos = 0;
            IntPtr ptr = GetFileInfo(num);
            String buf = Marshal.PtrToStringAnsi(ptr);
            lastPos = buf.IndexOf('?',pos);
            String name = buf.Substring(pos, lastPos - pos);
            pos = lastPos+1;
            lastPos = buf.IndexOf('?',pos);
            String path = buf.Substring(pos, lastPos - pos);
            pos = lastPos + 1;
            lastPos = buf.IndexOf('?', pos);
            int size = Convert.ToInt32(buf.Substring(pos, lastPos - pos));
            pos = lastPos +1 ;
            lastPos = buf.IndexOf('?',pos);
            int packSize = Convert.ToInt32(buf.Substring(pos, lastPos - pos));
            pos = lastPos+1 ;
            int PosIn = Convert.ToInt32(buf.Substring(pos));
            return new File(name,path,size,packSize,PosIn);
        }

    }
}
