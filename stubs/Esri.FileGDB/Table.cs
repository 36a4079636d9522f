// Stand-in for Esri's FileGDB .NET API: a table of a .gdb, its fields and its rows, read through
// GDAL's OpenFileGDB driver.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;

namespace Esri.FileGDB
{
    public enum FieldType { SmallInteger, Integer, Single, Double, String, Date, OID, Geometry, Blob, Raster, GUID, GlobalID, XML }

    public enum RowInstance { Recycle }

    // Laid out as GDAL's OGREnvelope3D, which fills it.
    [StructLayout(LayoutKind.Sequential)]
    public struct Envelope
    {
        public double xMin;
        public double xMax;
        public double yMin;
        public double yMax;
        public double zMin;
        public double zMax;
    }

    public class Table
    {
        private IntPtr layer;
        private Envelope? extent;
        private FieldInfo fields;

        internal Table(IntPtr layer, string definition)
        {
            this.layer = layer;
            Definition = definition;
        }

        /// <summary>The table's XML definition as the catalog stores it.</summary>
        public string Definition { get; }

        public int RowCount
        {
            get { return (int)Gdal.OGR_L_GetFeatureCount(layer, 1); }
        }

        /// <summary>The 3D envelope of all the table's geometries.</summary>
        public Envelope Extent
        {
            get
            {
                if (extent == null)
                {
                    Envelope all = new Envelope();
                    bool first = true;
                    foreach (Row row in new RowCollection(layer))
                    {
                        IntPtr geometry = Gdal.OGR_F_GetGeometryRef(row.Feature);
                        if (geometry == IntPtr.Zero)
                        {
                            continue;
                        }
                        Gdal.OGR_G_GetEnvelope3D(geometry, out Envelope one);
                        if (!first)
                        {
                            one.xMin = Math.Min(one.xMin, all.xMin);
                            one.xMax = Math.Max(one.xMax, all.xMax);
                            one.yMin = Math.Min(one.yMin, all.yMin);
                            one.yMax = Math.Max(one.yMax, all.yMax);
                            one.zMin = Math.Min(one.zMin, all.zMin);
                            one.zMax = Math.Max(one.zMax, all.zMax);
                        }
                        all = one;
                        first = false;
                    }
                    extent = all;
                }
                return extent.Value;
            }
        }

        public FieldInfo FieldInformation
        {
            get { return fields ??= new FieldInfo(Definition); }
        }

        /// <summary>The rows that match whereClause, all of them when it is "".</summary>
        public RowCollection Search(string subFields, string whereClause, RowInstance rowInstance)
        {
            // subFields and rowInstance are ignored here, so every field of a row stays readable,
            // whereas Esri's Search returns only the listed subfields.
            if (Gdal.OGR_L_SetAttributeFilter(layer, whereClause == "" ? null : whereClause) != 0)
            {
                throw new Exception("Bad where clause " + whereClause + ": " + Gdal.LastError());
            }
            return new RowCollection(layer);
        }

        public void Close()
        {
            // Only forgets the layer handle: the layer belongs to the GDAL dataset and is freed
            // when Geodatabase.Close closes that dataset, while Esri's Table.Close closes the
            // table itself.
            layer = IntPtr.Zero;
        }
    }

    /// <summary>The fields of a table, in the order of its definition.</summary>
    public class FieldInfo
    {
        private readonly List<(string Name, int Length, FieldType Type)> fields = new List<(string, int, FieldType)>();

        internal FieldInfo(string definition)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(definition);
            foreach (XmlElement field in document.GetElementsByTagName("GPFieldInfoEx"))
            {
                fields.Add((field["Name"].InnerText, int.Parse(field["Length"].InnerText),
                    Enum.Parse<FieldType>(field["FieldType"].InnerText.Replace("esriFieldType", ""))));
            }
        }

        public int Count
        {
            get { return fields.Count; }
        }

        public string GetFieldName(int index)
        {
            return fields[index].Name;
        }

        public int GetFieldLength(int index)
        {
            return fields[index].Length;
        }

        public FieldType GetFieldType(int index)
        {
            return fields[index].Type;
        }
    }

    /// <summary>
    /// The rows of a search. Each row is recycled: it holds its feature until the next row is read.
    /// </summary>
    public class RowCollection : IEnumerable<Row>
    {
        private readonly IntPtr layer;

        internal RowCollection(IntPtr layer)
        {
            this.layer = layer;
        }

        public IEnumerator<Row> GetEnumerator()
        {
            Gdal.OGR_L_ResetReading(layer);
            IntPtr feature;
            while ((feature = Gdal.OGR_L_GetNextFeature(layer)) != IntPtr.Zero)
            {
                try
                {
                    yield return new Row(feature);
                }
                finally
                {
                    Gdal.OGR_F_Destroy(feature);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>Ends the search: the table reads all its rows again from the start.</summary>
        public void Close()
        {
            Gdal.OGR_L_SetAttributeFilter(layer, null);
            Gdal.OGR_L_ResetReading(layer);
        }
    }

    public class Row
    {
        internal Row(IntPtr feature)
        {
            Feature = feature;
        }

        internal IntPtr Feature { get; }

        public int GetOID()
        {
            return (int)Gdal.OGR_F_GetFID(Feature);
        }

        public string GetString(string name)
        {
            return Gdal.GetFieldAsString(Feature, Field(name));
        }

        public short GetShort(string name)
        {
            return (short)Gdal.OGR_F_GetFieldAsInteger(Feature, Field(name));
        }

        public int GetInteger(string name)
        {
            return Gdal.OGR_F_GetFieldAsInteger(Feature, Field(name));
        }

        public float GetFloat(string name)
        {
            return (float)Gdal.OGR_F_GetFieldAsDouble(Feature, Field(name));
        }

        public double GetDouble(string name)
        {
            return Gdal.OGR_F_GetFieldAsDouble(Feature, Field(name));
        }

        public DateTime GetDate(string name)
        {
            Gdal.OGR_F_GetFieldAsDateTime(Feature, Field(name), out int year, out int month, out int day,
                out int hour, out int minute, out int second, out _);
            return new DateTime(year, month, day, hour, minute, second);
        }

        public Guid GetGUID(string name)
        {
            return new Guid(GetString(name));
        }

        public ShapeBuffer GetGeometry()
        {
            return ShapeBuffer.Read(Gdal.OGR_F_GetGeometryRef(Feature));
        }

        // A field's text, "" when it is null; for the catalog's own tables.
        internal string Text(string name)
        {
            return Gdal.GetFieldAsString(Feature, Gdal.OGR_F_GetFieldIndex(Feature, name));
        }

        // The index of a field that holds a value; throws when there is no such field or it is null.
        private int Field(string name)
        {
            int index = Gdal.OGR_F_GetFieldIndex(Feature, name);
            if (index < 0)
            {
                throw new ArgumentException("No field " + name);
            }
            if (Gdal.OGR_F_IsFieldSetAndNotNull(Feature, index) == 0)
            {
                throw new InvalidOperationException("The value of " + name + " is null");
            }
            return index;
        }
    }
}
