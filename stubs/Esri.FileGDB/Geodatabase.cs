// Stand-in for Esri's FileGDB .NET API: opens a .gdb folder through GDAL's OpenFileGDB driver and
// finds its datasets in the geodatabase's own catalog, the system tables GDB_Items and GDB_ItemTypes.
using System;
using System.Collections.Generic;

namespace Esri.FileGDB
{
    public class Geodatabase
    {
        private IntPtr dataset;
        private readonly List<(string Path, string Type, string Name, string Definition)> catalog = new List<(string, string, string, string)>();

        private Geodatabase(IntPtr dataset)
        {
            this.dataset = dataset;
            Dictionary<string, string> typeNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Row type in SystemTable("GDB_ItemTypes").Search("*", "", RowInstance.Recycle))
            {
                typeNames[type.Text("UUID")] = type.Text("Name");
            }
            foreach (Row item in SystemTable("GDB_Items").Search("*", "", RowInstance.Recycle))
            {
                catalog.Add((item.Text("Path"), typeNames.GetValueOrDefault(item.Text("Type"), ""), item.Text("Name"), item.Text("Definition")));
            }
        }

        public static Geodatabase Open(string path)
        {
            Gdal.GDALAllRegister();
            // Opens read-only, with only the vector and verbose-error flags and only the
            // OpenFileGDB driver, where Esri's Open gives a geodatabase that can also be edited.
            IntPtr dataset = Gdal.GDALOpenEx(path, Gdal.OfVector | Gdal.OfVerboseError, new[] { "OpenFileGDB", null }, IntPtr.Zero, IntPtr.Zero);
            if (dataset == IntPtr.Zero)
            {
                throw new Exception("Cannot open " + path + ": " + Gdal.LastError());
            }
            return new Geodatabase(dataset);
        }

        /// <summary>
        /// The catalog paths of the items directly under parentPath whose type is named
        /// datasetType, or of every type when datasetType is "".
        /// </summary>
        public string[] GetChildDatasets(string parentPath, string datasetType)
        {
            List<string> children = new List<string>();
            foreach (var item in catalog)
            {
                int slash = item.Path.LastIndexOf('\\');
                string parent = (slash == 0) ? "\\" : (slash > 0 ? item.Path.Substring(0, slash) : null);
                if (item.Path != "\\" && parent == parentPath && (datasetType == "" || item.Type == datasetType))
                {
                    children.Add(item.Path);
                }
            }
            return children.ToArray();
        }

        public Table OpenTable(string path)
        {
            foreach (var item in catalog)
            {
                IntPtr layer = (item.Path == path) ? Gdal.GDALDatasetGetLayerByName(dataset, item.Name) : IntPtr.Zero;
                if (layer != IntPtr.Zero)
                {
                    return new Table(layer, item.Definition);
                }
            }
            throw new Exception("No table at " + path);
        }

        public void Close()
        {
            Gdal.GDALClose(dataset);
            dataset = IntPtr.Zero;
        }

        private Table SystemTable(string name)
        {
            IntPtr layer = Gdal.GDALDatasetGetLayerByName(dataset, name);
            if (layer == IntPtr.Zero)
            {
                throw new Exception("No " + name + " in the geodatabase: " + Gdal.LastError());
            }
            return new Table(layer, "");
        }
    }
}
