/*
 * Converts every feature class of a file geodatabase into one ADO.NET DataSet and writes it out as
 * an XML schema file and an XML data file. Main walks the geodatabase's datasets and reads each
 * table's XML definition for its WKID and shape type. For each supported table with rows, it
 * builds a data table whose rows are features or feature parts. All vertices go into one shared
 * point table, and each feature row holds a 1-based start and end index into it; extents go into a
 * projection table and per-record failures into an error table. CopyDataFields fills the attribute
 * columns of each new row from the current geodatabase row, so the data table's columns must exist
 * before it runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using System.Text;
using Esri.FileGDB;

/// <summary>
/// Holds the console entry point, the attribute copier and a small vertex struct; everything is
/// static and no state is kept between calls.
/// </summary>
class FileGDBIMP
{
    /// <summary>
    /// Expects args[0] as the geodatabase path and args[1] as the output path without extension.
    /// With fewer than two arguments it does nothing and still exits with code 0. Exceptions
    /// outside the per-record handler are not caught here.
    /// </summary>
    static void Main(string[] args)
    {
        Geodatabase gdb;
        string gdbPath;
        string outPath;
        // Start time, used only for the elapsed-seconds text printed at the end.
        DateTime dteBgn;

        //  Only run if there are arguments passed into the imp utility
        
        if (args.Length > 1)
        {
            dteBgn = DateTime.Now;
            Console.Write("DS> Extracting Content ... ");
            
            gdbPath = args[0];
            outPath = args[1];   // Output path for the .xsd and .xml files

            //  Open the geodatabase
            
            gdb = Geodatabase.Open(gdbPath);

            //  Enumerate all feature classes
            
            List<string> tblNam = new List<string>();
            // Each name returned for the root with an empty type filter is searched for feature
            // classes one level down. Feature classes directly under the root are appended
            // afterwards, so they are processed after the nested ones.
            string[] datNam = gdb.GetChildDatasets("\\", "");
            for (int i = 0; i <= datNam.Length - 1; i++)
            {
                string[] cls = gdb.GetChildDatasets(datNam[i], "Feature Class");
                if (cls.Length > 0)
                {
                    tblNam.AddRange(cls);
                }
            }

            //  Add the feature classes found at the root as well
            
            tblNam.AddRange(gdb.GetChildDatasets("\\", "Feature Class"));

            //  Begin converting dataset
            
            if (tblNam.Count > 0)
            {
                //  Prepare the dataset.
                
                DataSet dst = new DataSet();
                // The DataSet name becomes the root element of the XML and comes from the last
                // path segment, e.g. C:\data\City.gdb gives City.
                dst.DataSetName = Path.GetFileNameWithoutExtension(gdbPath);

                //  Prepare the error handler
                
                DataTable errTbl = dst.Tables.Add();
                // One row per record that threw while being converted; TblNam holds the raw
                // geodatabase path, not the underscored table name.
                errTbl.TableName = "_ALLERR_";
                errTbl.Columns.Add("TblNam", typeof(string));
                errTbl.Columns.Add("ErrCod", typeof(string));

                //  Prepare the projection handler
                
                DataTable prjTbl = dst.Tables.Add();
                // One row per exported table, holding its extent, feature count, shape kind and
                // WKID. RowCnt counts features, while the data table may hold more rows because it
                // has one per part. TblNam matches the data table's name.
                prjTbl.TableName = "_ALLPRJ_";
                prjTbl.Columns.Add("TblNam", typeof(string));
                prjTbl.Columns.Add("EasMin", typeof(double));
                prjTbl.Columns.Add("EasMax", typeof(double));
                prjTbl.Columns.Add("NorMin", typeof(double));
                prjTbl.Columns.Add("NorMax", typeof(double));
                prjTbl.Columns.Add("ElvMin", typeof(double));
                prjTbl.Columns.Add("ElvMax", typeof(double));
                prjTbl.Columns.Add("ShpTyp", typeof(string));
                prjTbl.Columns.Add("RowCnt", typeof(int));
                prjTbl.Columns.Add("EpsCod", typeof(int));

                //  Prepare the "All" point handler
                
                DataTable allPnt = dst.Tables.Add();
                allPnt.TableName = "_ALLPTS_";
                allPnt.Columns.Add("I", typeof(int));
                allPnt.Columns.Add("X", typeof(double));
                allPnt.Columns.Add("Y", typeof(double));
                allPnt.Columns.Add("Z", typeof(double));
                // Holds the vertex index written for single-point features.
                int allPtr = 0;

                //  Enumerate through layers
                
                foreach (string tblObj in tblNam)
                {
                    Table tblGeo = gdb.OpenTable(tblObj);
                    // Left empty unless the definition has a WKID and a recognised shape type; an
                    // empty value means the table is skipped but still closed.
                    string tblShp = "";

                    int tblEps = 0;

                    //  Determine layer information
                    
                    XmlDocument tblDef = new XmlDocument();
                    tblDef.LoadXml(tblGeo.Definition);
                    tblDef.Normalize();
                    XmlElement tblEle = tblDef.DocumentElement;
                    // WKID is searched at any depth and only the first match is used, while
                    // ShapeType is looked up only as a direct child of the root element.
                    XmlNodeList tblSrs = tblEle.GetElementsByTagName("WKID");
                    XmlElement tblShpTyp = ((XmlElement)(tblEle.SelectSingleNode("ShapeType")));
                    XmlElement tblWkd = ((XmlElement)(tblSrs[0]));
                    if ((tblWkd != null))
                    {
                        tblEps = Convert.ToInt32(tblWkd.InnerText);
                        // Multipoint tables are reported as Point, the same as single points. Any
                        // other shape type leaves tblShp empty, so the table is not exported.
                        switch (tblShpTyp.InnerText)
                        {
                            case "esriGeometryPoint":
                                tblShp = "Point";
                                break;
                            case "esriGeometryPolyline":
                                tblShp = "Polyline";
                                break;
                            case "esriGeometryPolygon":
                                tblShp = "Polygon";
                                break;
                            case "esriGeometryMultipoint":
                                tblShp = "Point";
                                break;
                        }
                    }

                    //  Note that no coordinate system is available for this geodatabase
                    //  type.  Hence no write is performed.
                    
                    if (tblShp != "")
                    {
                        //  Make sure we have a layer to write
                        
                        if ((tblGeo.RowCount > 0))
                        {
                            // Largest part count seen over this table's features. It stays 1 when
                            // every feature is single-part, which later drops the Shape_Part
                            // column.
                            int maxPrts = 1;

                            //  Write the projection descriptions
                            
                            DataRow tblRow = prjTbl.Rows.Add();
                            // Drops the leading separator and turns the rest into underscores,
                            // e.g. \Hydro\Rivers becomes Hydro_Rivers. The data table below is
                            // named by the same rule, so the two can be joined.
                            tblRow["TblNam"] = tblObj.Substring(1).Replace("\\", "_");
                            tblRow["EasMin"] = tblGeo.Extent.xMin;
                            tblRow["EasMax"] = tblGeo.Extent.xMax;
                            tblRow["NorMin"] = tblGeo.Extent.yMin;
                            tblRow["NorMax"] = tblGeo.Extent.yMax;
                            tblRow["ElvMin"] = tblGeo.Extent.zMin;
                            tblRow["ElvMax"] = tblGeo.Extent.zMax;
                            tblRow["RowCnt"] = tblGeo.RowCount;
                            tblRow["ShpTyp"] = tblShp;
                            tblRow["EpsCod"] = tblEps;
                            DataTable tblDat = dst.Tables.Add();
                            tblDat.TableName = tblObj.Substring(1).Replace("\\", "_");
                            // The two index columns come first; their names start and end with
                            // underscores so CopyDataFields skips them.
                            tblDat.Columns.Add("_CRDBEG_", typeof(int));
                            tblDat.Columns.Add("_CRDEND_", typeof(int));

                            //  Enumerate the columns write the structure
                            
                            FieldInfo attFld = tblGeo.FieldInformation;
                            for (int i = 0; i <= attFld.Count - 1; i++)
                            {
                                string fldNam = attFld.GetFieldName(i);
                                int fldLen = attFld.GetFieldLength(i);
                                FieldType fldTyp = attFld.GetFieldType(i);

                                // Geometry is stored through the vertex table instead of as a
                                // column. Field types not listed in the switch get no column at
                                // all.
                                if (fldTyp != FieldType.Geometry)
                                {
                                    switch (fldTyp)
                                    {
                                        case FieldType.Date:
                                            // Dates and GUIDs are kept as text. The DefaultValue
                                            // acts as a marker that CopyDataFields reads to pick
                                            // the matching getter, and it is also what a row keeps
                                            // if the copy never sets the column.
                                            DataColumn cldDat = tblDat.Columns.Add(fldNam, typeof(string));
                                            cldDat.DefaultValue = "DATE";
                                            break;
                                        case FieldType.Double:
                                            tblDat.Columns.Add(fldNam, typeof(double));
                                            break;
                                        case FieldType.GUID:
                                            DataColumn cldGuid = tblDat.Columns.Add(fldNam, typeof(string));
                                            cldGuid.DefaultValue = "GUID";
                                            break;
                                        case FieldType.Integer:
                                            tblDat.Columns.Add(fldNam, typeof(int));
                                            break;
                                        case FieldType.OID:
                                            // The OID field is typed Int64, and CopyDataFields
                                            // fills every Int64 column from GetOID rather than by
                                            // field name.
                                            tblDat.Columns.Add(fldNam, typeof(Int64));
                                            break;
                                        case FieldType.Single:
                                            tblDat.Columns.Add(fldNam, typeof(float));
                                            break;
                                        case FieldType.SmallInteger:
                                            tblDat.Columns.Add(fldNam, typeof(Int16));
                                            break;
                                        case FieldType.String:
                                            tblDat.Columns.Add(fldNam, typeof(string));
                                            break;
                                    }
                                }
                            }
                            // Added last so it sits after all attribute columns; it may be removed
                            // once all records are read.
                            tblDat.Columns.Add("Shape_Part", typeof(string));

                            //  Write the data records
                            
                            RowCollection recs = tblGeo.Search("*", "", RowInstance.Recycle);
                            foreach (Row rec in recs)
                            {
                                // A failure anywhere in one record is logged to _ALLERR_ and the
                                // loop moves on. Rows and vertices already added for that record
                                // before the failure remain in the tables.
                                try
                                {
                                    //  Write data records
                                    
                                    ShapeBuffer geoShp = rec.GetGeometry();
                                    // The first two bytes of the shape buffer are read as the code
                                    // that selects the branch below. Codes with no case, and 50
                                    // and 54, add no rows.
                                    int geoTyp = BitConverter.ToInt16(geoShp.shapeBuffer, 0);
                                    switch (geoTyp)
                                    {
                                        case 1:
                                            PointShapeBuffer geoPnt = ((PointShapeBuffer)(rec.GetGeometry()));
                                            DataRow clnDat = tblDat.Rows.Add();
                                            Point geoXYP = geoPnt.point;
                                            // The next vertex index is the current count plus one,
                                            // e.g. with 41 vertices already stored the point
                                            // becomes vertex 42, and the feature row gets 42 as
                                            // both start and end.
                                            allPtr = (allPnt.Rows.Count + 1);
                                            clnDat["_CRDBEG_"] = allPtr;
                                            clnDat["_CRDEND_"] = allPtr;
                                            // Single points are labelled All, and they never raise
                                            // maxPrts.
                                            clnDat["Shape_Part"] = "All";
                                            DataRow pntRow = allPnt.Rows.Add();
                                            pntRow["I"] = allPtr;
                                            pntRow["X"] = geoXYP.x;
                                            pntRow["Y"] = geoXYP.y;
                                            // This branch always stores a Z of 0.
                                            pntRow["Z"] = 0;
                                            // Copies the record's attribute values into the new
                                            // row by column name.
                                            CopyDataFields(rec, clnDat);
                                            break;
                                        case 3:
                                            MultiPartShapeBuffer geoLnP = ((MultiPartShapeBuffer)(rec.GetGeometry()));
                                            List<Point> geoLnP_pnt = new List<Point>(geoLnP.Points);
                                            List<int> geoLnP_prt = new List<int>(geoLnP.Parts);
                                            // Parts holds each part's starting offset into Points,
                                            // and appending the point count as an end marker lets
                                            // part i run from prt[i] to prt[i+1]-1. E.g. Parts
                                            // {0,4} with 7 points gives {0,4,7}, so the first part
                                            // is points 0..3 and the second is points 4..6.
                                            geoLnP_prt.Add(geoLnP_pnt.Count);
                                            maxPrts = Math.Max(maxPrts, geoLnP.Parts.Length);
                                            // Writes one data row per part; the loop stops at
                                            // Count-2 because the last entry is the end marker,
                                            // not a part.
                                            for (int i = 0; (i <= (geoLnP_prt.Count - 2)); i++)
                                            {
                                                DataRow clnLnP = tblDat.Rows.Add();
                                                int geoLnP_bgn = geoLnP_prt[i];
                                                int geoLnP_end = (geoLnP_prt[(i + 1)] - 1);
                                                // The start index is taken before the part's
                                                // vertices are appended and the end index after, so
                                                // with 10 stored vertices a 4-point part spans
                                                // 11..14.
                                                clnLnP["_CRDBEG_"] = (allPnt.Rows.Count + 1);
                                                for (int j = geoLnP_bgn; (j <= geoLnP_end); j++)
                                                {
                                                    DataRow vtxLnP = allPnt.Rows.Add();
                                                    vtxLnP["I"] = allPnt.Rows.Count;
                                                    vtxLnP["X"] = geoLnP_pnt[j].x;
                                                    vtxLnP["Y"] = geoLnP_pnt[j].y;
                                                    vtxLnP["Z"] = 0;
                                                }
                                                clnLnP["_CRDEND_"] = allPnt.Rows.Count;
                                                // The label reads like 2 of 3 and counts real parts
                                                // only, not the end marker.
                                                clnLnP["Shape_Part"] = (((i + 1) + " of ") 
                                                            + (geoLnP_prt.Count - 1));
                                                // Every part row gets the same attribute values, so
                                                // a three-part feature yields three rows.
                                                CopyDataFields(rec, clnLnP);
                                            }
                                            break;
                                        case 5:
                                            // Uses the same part splitting and indexing as the
                                            // branch above, for this code.
                                            MultiPartShapeBuffer geoPly = ((MultiPartShapeBuffer)(rec.GetGeometry()));
                                            List<Point> geoPly_pnt = new List<Point>(geoPly.Points);
                                            List<int> geoPly_prt = new List<int>(geoPly.Parts);
                                            geoPly_prt.Add(geoPly_pnt.Count);
                                            maxPrts = Math.Max(maxPrts, geoPly.Parts.Length);
                                            for (int i = 0; (i <= (geoPly_prt.Count - 2)); i++)
                                            {
                                                DataRow clnPly = tblDat.Rows.Add();
                                                int geoPly_bgn = geoPly_prt[i];
                                                int geoPly_end = (geoPly_prt[(i + 1)] - 1);
                                                clnPly["_CRDBEG_"] = (allPnt.Rows.Count + 1);
                                                for (int j = geoPly_bgn; (j <= geoPly_end); j++)
                                                {
                                                    DataRow vtxPly = allPnt.Rows.Add();
                                                    vtxPly["I"] = allPnt.Rows.Count;
                                                    vtxPly["X"] = geoPly_pnt[j].x;
                                                    vtxPly["Y"] = geoPly_pnt[j].y;
                                                    vtxPly["Z"] = 0;
                                                }
                                                clnPly["_CRDEND_"] = allPnt.Rows.Count;
                                                clnPly["Shape_Part"] = (((i + 1) + " of ") 
                                                            + (geoPly_prt.Count - 1));
                                                CopyDataFields(rec, clnPly);
                                            }
                                            break;
                                        case 9:
                                            // Works like the first point branch, but the vertex
                                            // takes the buffer's Z value.
                                            PointShapeBuffer geoXYZ = ((PointShapeBuffer)(rec.GetGeometry()));
                                            DataRow clnPXYZ = tblDat.Rows.Add();
                                            allPtr = (allPnt.Rows.Count + 1);
                                            clnPXYZ["_CRDBEG_"] = allPtr;
                                            clnPXYZ["_CRDEND_"] = allPtr;
                                            clnPXYZ["Shape_Part"] = "All";
                                            DataRow vtxPXYZ = allPnt.Rows.Add();
                                            vtxPXYZ["I"] = allPnt.Rows.Count;
                                            vtxPXYZ["X"] = geoXYZ.point.x;
                                            vtxPXYZ["Y"] = geoXYZ.point.y;
                                            vtxPXYZ["Z"] = geoXYZ.Z;
                                            CopyDataFields(rec, clnPXYZ);
                                            break;
                                        case 10:
                                        case 19:
                                            // Both codes are split into parts as above, and each
                                            // vertex also takes its Z from Zs at the same index as
                                            // its point.
                                            MultiPartShapeBuffer geoPXYZ = ((MultiPartShapeBuffer)(rec.GetGeometry()));
                                            List<Point> geoPXYZ_pnt = new List<Point>(geoPXYZ.Points);
                                            List<int> geoPXYZ_prt = new List<int>(geoPXYZ.Parts);
                                            geoPXYZ_prt.Add(geoPXYZ_pnt.Count);
                                            maxPrts = Math.Max(maxPrts, geoPXYZ.Parts.Length);
                                            for (int i = 0; (i <= (geoPXYZ_prt.Count - 2)); i++)
                                            {
                                                DataRow clnPXYZ_row = tblDat.Rows.Add();
                                                int geoPXYZ_bgn = geoPXYZ_prt[i];
                                                int geoPXYZ_end = (geoPXYZ_prt[(i + 1)] - 1);
                                                clnPXYZ_row["_CRDBEG_"] = (allPnt.Rows.Count + 1);
                                                for (int j = geoPXYZ_bgn; (j <= geoPXYZ_end); j++)
                                                {
                                                    DataRow vtxPXYZ_row = allPnt.Rows.Add();
                                                    vtxPXYZ_row["I"] = allPnt.Rows.Count;
                                                    vtxPXYZ_row["X"] = geoPXYZ_pnt[j].x;
                                                    vtxPXYZ_row["Y"] = geoPXYZ_pnt[j].y;
                                                    vtxPXYZ_row["Z"] = geoPXYZ.Zs[j];
                                                }
                                                clnPXYZ_row["_CRDEND_"] =  allPnt.Rows.Count;
                                                clnPXYZ_row["Shape_Part"] = (((i + 1) + " of ") 
                                                            + (geoPXYZ_prt.Count - 1));
                                                CopyDataFields(rec, clnPXYZ_row);
                                            }
                                            break;
                                        case 8:
                                        case 20:
                                            // Write point buffer
                                            
                                            MultiPointShapeBuffer MultiPoint = ((MultiPointShapeBuffer)(rec.GetGeometry()));
                                            int NumPoints = MultiPoint.NumPoints;
                                            Point[] Points = MultiPoint.Points;
                                            double[] Zs = MultiPoint.Zs;

                                            // Points are first staged as Point3d values so the two
                                            // codes can share one writing loop.
                                            List<Point3d> PointsList = new List<Point3d>(NumPoints);
                                            for (int i = 0; i <= (NumPoints - 1); i++)
                                            {
                                                Point3d Pnt = new Point3d();

                                                Pnt.X = Points[i].x;
                                                Pnt.Y = Points[i].y;
                                                // Two-dimensional multipoints have no Zs and store Z as 0.
                                                Pnt.Z = (geoTyp == 20) ? Zs[i] : 0;
                                                PointsList.Add(Pnt);
                                            }

                                            //  The tracking variable is used for
                                            //  tracking multiparts of the geometry.
                                            int Multi_Pnt_Part = 1;

                                            //  Set partition count
                                            maxPrts = Math.Max(maxPrts, PointsList.Count);

                                            //  Write parts of multiparts (each point within a multipoint
                                            //  could be a part, declared here as a row).  Also we are
                                            //  using string over int to support operations using wild cards
                                            
                                            foreach (Point3d PntPrtsRow in PointsList)
                                            {
                                                // Every point of a multipoint becomes its own row
                                                // with start and end on the same vertex. A
                                                // multipoint with a single point leaves maxPrts at
                                                // 1.
                                                DataRow clnPXYZ_row = tblDat.Rows.Add();

                                                clnPXYZ_row["_CRDBEG_"] =  (allPnt.Rows.Count + 1);

                                                //  Write Allpoints row
                                                
                                                DataRow vtxPXYZ_row = allPnt.Rows.Add();

                                                vtxPXYZ_row["I"] = allPnt.Rows.Count;
                                                vtxPXYZ_row["X"] = PntPrtsRow.X;
                                                vtxPXYZ_row["Y"] = PntPrtsRow.Y;
                                                vtxPXYZ_row["Z"] = PntPrtsRow.Z;

                                                //  Connect ALLPoints row to calling feture
                                                
                                                clnPXYZ_row["_CRDEND_"] = allPnt.Rows.Count;
                                                // The label counts points, e.g. 3 of 5.
                                                clnPXYZ_row["Shape_Part"] = (Multi_Pnt_Part + " of " + PointsList.Count);
                                                CopyDataFields(rec, clnPXYZ_row);

                                                //  Prepare for the next vertex
                                                
                                                Multi_Pnt_Part += 1;
                                            }
                                            break;
                                        // These codes match a case but produce no rows or
                                        // vertices.
                                        case 50:
                                            break;
                                        case 54:
                                            break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    DataRow errRow = errTbl.Rows.Add();
                                    errRow["TblNam"] = tblObj;
                                    errRow["ErrCod"] = ex.Message;
                                }
                            }
                            // Closes the record cursor before the Shape_Part check and before the
                            // table itself is closed.
                            recs.Close();

                            //  Remove the Shape_Part column if none of the features have parts
                            
                            if (maxPrts == 1)
                            {
                                // Removing the column also discards the All and 1 of 1 labels
                                // already written into it.
                                tblDat.Columns.Remove("Shape_Part");
                            }
                        }
                    }
                    // Tables skipped for lack of a WKID, an unknown shape type or zero rows are
                    // closed here too.
                    tblGeo.Close();
                }

                //  Write the schema, data
                
                string xsdPath = outPath + ".xsd";
                string xmlPath = outPath + ".xml";
                // Schema and data go to separate files, named by appending .xsd and .xml to the
                // output path. Nothing is written when no feature class was found.
                dst.WriteXmlSchema(xsdPath);
                dst.WriteXml(xmlPath);
            }
            gdb.Close();
            // Prints the elapsed time on the same line as the earlier progress text, e.g. 3.2500
            // Seconds.
            Console.Write((DateTime.Now.Subtract(dteBgn).TotalSeconds).ToString("0.0000 Seconds"));
        }
        Environment.Exit(0);
    }

    /// <summary>
    /// Fills each attribute column of DatRow from the geodatabase row by matching the column name,
    /// choosing the getter from the column's .NET type. Columns whose names start or end with an
    /// underscore, and Shape_Part, are left alone, so an attribute field named that way is never
    /// filled. Getter failures store 0 for numbers and an empty string for text instead of
    /// throwing.
    /// </summary>
    private static void CopyDataFields(Row GeoRow, DataRow DatRow)
    {
        foreach (DataColumn col in DatRow.Table.Columns)
        {
            if ((col.ColumnName.StartsWith("_") == false))
            {
                if ((col.ColumnName.EndsWith("_") == false))
                {
                    if ((col.ColumnName.Equals("Shape_Part") == false))
                    {
                        // Switches on the full type name, e.g. System.Double.
                        switch (col.DataType.ToString())
                        {
                            case "System.Date":
                                try
                                {
                                    DatRow[col.ColumnName] = GeoRow.GetDate(col.ColumnName);
                                }
                                catch
                                {
                                }
                                break;
                            case "System.Double":
                                try
                                {
                                    DatRow[col.ColumnName] = GeoRow.GetDouble(col.ColumnName);
                                }
                                catch
                                {
                                    DatRow[col.ColumnName] = 0;
                                }
                                break;
                            case "System.Int16":
                                try
                                {
                                    DatRow[col.ColumnName] = GeoRow.GetShort(col.ColumnName);
                                }
                                catch
                                {
                                    DatRow[col.ColumnName] = 0;
                                }
                                break;
                            case "System.Int32":
                                try
                                {
                                    DatRow[col.ColumnName] = GeoRow.GetInteger(col.ColumnName);
                                }
                                catch
                                {
                                    DatRow[col.ColumnName] = 0;
                                }
                                break;
                            case "System.Int64":
                                // Int64 columns take the row's object ID with no name lookup and
                                // no local handler, so a failure here reaches the per-record
                                // handler in Main.
                                DatRow[col.ColumnName] = GeoRow.GetOID();
                                break;
                            case "System.Single":
                                try
                                {
                                    DatRow[col.ColumnName] = GeoRow.GetFloat(col.ColumnName);
                                }
                                catch
                                {
                                    DatRow[col.ColumnName] = 0;
                                }
                                break;
                            case "System.String":
                                // The column default set while building the schema marks date and
                                // GUID columns. Both are stored in their ToString form, and the
                                // date form follows the current culture.
                                if ((col.DefaultValue == "DATE"))
                                {
                                    try
                                    {
                                        DatRow[col.ColumnName] = GeoRow.GetDate(col.ColumnName).ToString();
                                    }
                                    catch
                                    {
                                        DatRow[col.ColumnName] = "";
                                    }
                                }
                                else if ((col.DefaultValue == "GUID"))
                                {
                                    try
                                    {
                                        DatRow[col.ColumnName] = GeoRow.GetGUID(col.ColumnName).ToString();
                                    }
                                    catch
                                    {
                                        DatRow[col.ColumnName] = "";
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        // For plain text columns, a failed read becomes an empty
                                        // string.
                                        DatRow[col.ColumnName] = GeoRow.GetString(col.ColumnName);
                                    }
                                    catch
                                    {
                                        DatRow[col.ColumnName] = "";
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Simple vertex holder that stages multipoint coordinates before they are written to the
    /// shared point table.
    /// </summary>
    private struct Point3d
    {
        public double X;
        public double Y;
        public double Z;
    }
}
