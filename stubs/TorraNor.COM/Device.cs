// Stand-in for what the host program hands a reader: the device loader with its device and file list, and the
// progress callback. Written from the callers in src/; public classes a host program or a test can create.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace TorraNor.COM.FODM
{
    [ComVisible(true)]
    public class foDeviceLoader : IfoDeviceLoader
    {
        readonly foDevice _device = new foDevice();
        readonly foProperties _deviceProperties = new foProperties();
        // The names of the columns the reader asks the host to show in its file list.
        readonly List<string> _columns = new List<string>();

        public IfoDevice Device { get { return _device; } }
        public IfoProperties DeviceProperties { get { return _deviceProperties; } }
        public IList<string> FilesProperties { get { return _columns; } }

        public void AddDeviceProperty(string key, string name, string value) { _deviceProperties.Create(key, name, value); }

        public void AddFilesProperty(string key, string name, int width, FODM_ColumnAlignments alignment, bool visible)
        {
            _columns.Add(name);
        }
    }

    [ComVisible(true)]
    public class foDevice : IfoDevice
    {
        readonly foFiles _files = new foFiles();
        public IfoFiles Files { get { return _files; } }
    }

    // Files in the order added; a file whose key is already there is not added (Add and Create give null).
    [ComVisible(true)]
    public class foFiles : IfoFiles
    {
        readonly foList<IfoFile> _list = new foList<IfoFile>();
        public int Count { get { return _list.Count; } }
        public IfoFile this[object vKey] { get { return _list[vKey]; } }
        public IfoFile Add(IfoFile file) { return _list.Add(file.Key, file); }
        public IfoFile Create(string key, string fullPath, bool selected, bool cartesian, string projectionCode)
        {
            return _list.Add(key, new foFile(key, fullPath, selected, cartesian, projectionCode));
        }
        public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }
    }

    [ComVisible(true)]
    public class foFile : IfoFile
    {
        readonly foProperties _properties = new foProperties();
        public foFile(string key, string fullPath, bool selected, bool cartesian, string projectionCode)
        {
            Key = key; FullPath = fullPath; Selected = selected; Cartesian = cartesian; ProjectionCode = projectionCode;
        }
        public string Key { get; private set; }
        public string FullPath { get; private set; }
        public string Folder { get { return Path.GetDirectoryName(FullPath.Replace('\\', Path.DirectorySeparatorChar)); } }
        public string Name { get { return Path.GetFileName(FullPath.Replace('\\', Path.DirectorySeparatorChar)); } }
        public string Extension { get { return Path.GetExtension(FullPath).ToLower(); } }
        public bool Cartesian { get; private set; }
        public string ProjectionCode { get; private set; }
        public IfoProperties Properties { get { return _properties; } }
        public bool Selected { get; set; }
        public object Tag { get; set; }
    }

    // Keeps the progress range's end and the position; Progress returns false once Cancel is set.
    [ComVisible(true)]
    public class foCallBack : IfoCallBack
    {
        public double Max { get; private set; }
        public double Position { get; private set; }
        public bool Cancel { get; set; }

        public void StartProgress(FODM_ProgressTypes eType, double dMin, double dMax)
        {
            Max = dMax; Position = dMin;
        }
        public bool Progress(double dValue)
        {
            Position = dValue;
            return !Cancel;
        }
        public void EndProgress() { }
    }
}
