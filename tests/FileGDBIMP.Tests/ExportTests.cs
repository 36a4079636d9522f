/*
 * End-to-end tests of the export. An xUnit class fixture builds two small file geodatabases with
 * GDAL's command-line tools, runs FileGDBIMP.dll on each and loads the XML and XSD it writes back
 * into DataSets, which the tests in ExportTests only read. The fixture is built once for the whole
 * test class, in its constructor, so ogr2ogr, ogrinfo and dotnet must all be found on the path. A
 * failing command fails the fixture through Run's assertion. The tests check the table list and
 * its order, how each shape is cut into parts that index the shared vertex table, the projection
 * row of each layer, and the attribute columns and how they handle nulls.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// Makes two .gdb folders with ogr2ogr from data/shapes.csv, one with a feature dataset and one
/// with feature classes at its root only, and exports each with the built program.
/// </summary>
public class Exports
{
    /// <summary>
    /// The export of ds.gdb, which holds the feature dataset Ds and the Loose layer at its root;
    /// AtRoot is the export of root.gdb.
    /// </summary>
    public readonly DataSet WithDataset;
    public readonly DataSet AtRoot;
    /// <summary>
    /// Standard output of the first export only; the constructor drops the second export's output.
    /// </summary>
    public readonly string Output;

    public Exports()
    {
        string dir = Directory.CreateTempSubdirectory("filegdbimp").FullName;
        string withDataset = Path.Combine(dir, "ds.gdb");
        // The first Layer call creates ds.gdb and each later call adds a layer with -update.
        // FEATURE_DATASET puts Roads, Pts and Empty under Ds, so their catalog paths are \Ds\Roads
        // and so on.
        Layer(withDataset, "Roads", "line", "MULTILINESTRING", "EPSG:4326", "-lco", "FEATURE_DATASET=Ds");
        Layer(withDataset, "Pts", "point", "POINT", "EPSG:4326", "-lco", "FEATURE_DATASET=Ds");
        // Kind none is meant to match no line of the CSV, so Empty is created with no rows.
        Layer(withDataset, "Empty", "none", "POINT", "EPSG:4326", "-lco", "FEATURE_DATASET=Ds");
        Layer(withDataset, "Loose", "point", "POINT", "EPSG:4326");
        string atRoot = Path.Combine(dir, "root.gdb");
        // root.gdb mixes 2D and Z shapes under a projected SRS. NoSrs is given no -a_srs, so it
        // has no WKID to export.
        Layer(atRoot, "PtZ", "pointz", "POINTZ", "EPSG:32633");
        Layer(atRoot, "LineZ", "linez", "MULTILINESTRINGZ", "EPSG:32633");
        Layer(atRoot, "MPts", "mpointz", "MULTIPOINTZ", "EPSG:32633");
        Layer(atRoot, "Poly", "polygon", "POLYGON", "EPSG:32633");
        Layer(atRoot, "MPts2", "mpoint", "MULTIPOINT", "EPSG:32633");
        Layer(atRoot, "PolyZ", "polygonz", "POLYGONZ", "EPSG:32633");
        Layer(atRoot, "NoSrs", "point", "POINT", null);
        Output = Export(withDataset, out WithDataset);
        Export(atRoot, out AtRoot);
    }

    private static void Layer(string gdb, string name, string kind, string geometryType, string srs, params string[] more)
    {
        // The layer's rows are the lines of data/shapes.csv whose Kind is kind.
        string data = Path.Combine(AppContext.BaseDirectory, "data", "shapes");
        // For ds.gdb and Roads this gives ds.Roads.csv beside the gdb folder, and the copy below
        // gives ds.Roads.csvt. The CSV driver reads the column types from that file.
        string csv = Path.ChangeExtension(gdb, name + ".csv");
        string[] lines = File.ReadAllLines(data + ".csv");
        // Keeps the header line. The commas around kind make point match only the point rows, not
        // the pointz or mpoint rows.
        File.WriteAllLines(csv, lines.Take(1).Concat(lines.Where(line => line.Contains("," + kind + ","))));
        File.Copy(data + ".csvt", csv + "t");
        // A gdb folder that already exists is updated; otherwise -f OpenFileGDB creates it.
        string[] target = Directory.Exists(gdb) ? new[] { "-update" } : new[] { "-f", "OpenFileGDB" };
        string[] srsArgs = (srs == null) ? new string[0] : new[] { "-a_srs", srs };
        // KEEP_GEOM_COLUMNS=NO is a CSV open option that keeps the source geometry column out of
        // the attribute fields. -nln names the layer and -nlt sets its geometry type.
        Run("ogr2ogr", target.Concat(new[] { gdb, csv, "-oo", "KEEP_GEOM_COLUMNS=NO", "-nln", name, "-nlt", geometryType })
            .Concat(srsArgs).Concat(more).ToArray());
    }

    private static string Export(string gdb, out DataSet result)
    {
        // GDAL writes esriGeometryLine where the geodatabase's own type name is esriGeometryPolyline.
        Run("ogrinfo", gdb, "-dialect", "SQLite", "-sql",
            "UPDATE GDB_Items SET Definition = replace(Definition, '>esriGeometryLine<', '>esriGeometryPolyline<')");
        // For …/ds.gdb this gives …/ds, so the export is read back from ds.xsd and ds.xml beside
        // the gdb.
        string outBase = Path.ChangeExtension(gdb, null);
        // Runs the built program from the test's output folder, passing the gdb and the output
        // base as its two arguments.
        string output = Run("dotnet", Path.Combine(AppContext.BaseDirectory, "FileGDBIMP.dll"), gdb, outBase);
        result = new DataSet();
        // The schema is read first so that the columns keep their types (Int16, Single and so on);
        // ReadXml alone would infer them as strings.
        result.ReadXmlSchema(outBase + ".xsd");
        result.ReadXml(outBase + ".xml");
        return output;
    }

    private static string Run(string program, params string[] args)
    {
        // Both streams are redirected so that the output can be returned and the error text shown
        // in a failing assertion.
        ProcessStartInfo start = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true };
        // ArgumentList passes each argument as it is, so the SQL statement, with its spaces and
        // quotes, stays one argument.
        args.ToList().ForEach(start.ArgumentList.Add);
        using Process process = Process.Start(start);
        string output = process.StandardOutput.ReadToEnd();
        string errors = process.StandardError.ReadToEnd();
        process.WaitForExit();
        // Failing here, inside the fixture's constructor, fails every test of ExportTests and
        // shows the tool's error text.
        Assert.True(process.ExitCode == 0, program + " failed: " + errors);
        return output;
    }
}

public class ExportTests : IClassFixture<Exports>
{
    private readonly Exports exports;

    public ExportTests(Exports exports)
    {
        this.exports = exports;
    }

    [Fact]
    public void ExportWritesTheGeodatabaseAsOneDataSet()
    {
        DataSet ds = exports.WithDataset;
        // Only the output of the ds.gdb run is kept, so this checks that run.
        Assert.StartsWith("DS> Extracting Content ... ", exports.Output);
        Assert.Equal("ds", ds.DataSetName);
        // The _ALLERR_, _ALLPRJ_ and _ALLPTS_ tables come first. A layer inside a feature dataset
        // is named dataset_layer, a root layer keeps its own name, and Empty gets no table.
        Assert.Equal(new[] { "_ALLERR_", "_ALLPRJ_", "_ALLPTS_", "Ds_Roads", "Ds_Pts", "Loose" }, ds.Tables.Cast<DataTable>().Select(t => t.TableName));
        Assert.Equal("Main", ds.Tables["Ds_Roads"].Rows[0]["Name"]);
        // Row 1 is the second point. Its _CRDBEG_ is a 1-based index into _ALLPTS_, and a 2D point
        // gets Z 0.
        Assert.Equal("3 4 0", Vertex(ds, (int)ds.Tables["Ds_Pts"].Rows[1]["_CRDBEG_"]));
    }

    [Fact]
    public void LayersComeFromFeatureDatasetsAndTheRootLeavingOutEmptyOnesAndOnesWithoutWkid()
    {
        // \Loose stands at the root beside Ds, \Ds\Empty has no rows, \NoSrs has no WKID.
        Assert.Equal(new[] { "Ds_Roads", "Ds_Pts", "Loose" }, Column(exports.WithDataset.Tables["_ALLPRJ_"], "TblNam"));
        Assert.Equal(new[] { "PtZ", "LineZ", "MPts", "Poly", "MPts2", "PolyZ" }, Column(exports.AtRoot.Tables["_ALLPRJ_"], "TblNam"));
        // NoSrs is left out of the DataSet entirely, not just out of _ALLPRJ_.
        Assert.Null(exports.AtRoot.Tables["NoSrs"]);
    }

    [Fact]
    public void EachPartPointsAtItsVerticesInAllPoints()
    {
        DataSet ds = exports.WithDataset;
        DataSet root = exports.AtRoot;
        // Vertex numbers run across all tables of one DataSet: Roads takes 1 to 9, so Ds_Pts
        // starts at 10 and Loose at 12. Each part of a shape gets its own row, with Shape_Part as
        // k of n: Main's two line strings give rows 1-3 and 4-5.
        Assert.Equal(new[] { "1-3 1 of 2", "4-5 2 of 2", "6-7 1 of 1", "8-9 1 of 1" }, Parts(ds.Tables["Ds_Roads"]));
        Assert.Equal("5 5 0", Vertex(ds, 4));
        // Point tables have no Shape_Part column, and each row spans a single vertex.
        Assert.Equal(new[] { "10-10", "11-11" }, Parts(ds.Tables["Ds_Pts"]));
        Assert.Equal(new[] { "12-12", "13-13" }, Parts(ds.Tables["Loose"]));
        // The vertices of root.gdb are numbered from 1 again, because it is a separate DataSet.
        Assert.Equal(new[] { "1-1", "2-2" }, Parts(root.Tables["PtZ"]));
        Assert.Equal("4 5 6", Vertex(root, 2));
        Assert.Equal(new[] { "3-5" }, Parts(root.Tables["LineZ"]));
        Assert.Equal("2 2 3", Vertex(root, 5));
        // A multipoint is split like a multi-part line: each of its three points is a part with
        // its own row.
        Assert.Equal(new[] { "6-6 1 of 3", "7-7 2 of 3", "8-8 3 of 3" }, Parts(root.Tables["MPts"]));
        Assert.Equal("7 8 9", Vertex(root, 8));
        // Rings count as parts. A ring's last vertex repeats its first, so the first ring has 4
        // corners in 5 vertices (9-13) and the second has 3 corners in 4 (14-17).
        Assert.Equal(new[] { "9-13 1 of 2", "14-17 2 of 2" }, Parts(root.Tables["Poly"]));
        Assert.Equal("2 2 0", Vertex(root, 14));
        Assert.Equal(new[] { "18-18 1 of 2", "19-19 2 of 2" }, Parts(root.Tables["MPts2"]));
        Assert.Equal("2 2 0", Vertex(root, 19));
        Assert.Equal(new[] { "20-23" }, Parts(root.Tables["PolyZ"]));
        Assert.Equal("4 4 3", Vertex(root, 22));
        // The last range above ends at 23, so no vertex is left over.
        Assert.Equal(23, root.Tables["_ALLPTS_"].Rows.Count);
    }

    [Fact]
    public void ProjectionRowsDescribeEachLayer()
    {
        // Each row reads TblNam, x min and max, y min and max, z min and max, shape type, feature
        // count and WKID; a 2D layer has z 0 0. The count is of features, not exported rows:
        // Ds_Roads has 3 features split into 4 rows. Polyline depends on the catalog edit in
        // Export.
        Assert.Equal(new[] { "Ds_Roads 0 21 0 21 0 0 Polyline 3 4326", "Ds_Pts 1 3 2 4 0 0 Point 2 4326",
            "Loose 1 3 2 4 0 0 Point 2 4326" },
            Rows(exports.WithDataset.Tables["_ALLPRJ_"]));
        // A multipoint layer reports Point, whether or not it has Z.
        Assert.Equal(new[] { "PtZ 1 4 2 5 3 6 Point 2 32633", "LineZ 0 2 0 2 1 3 Polyline 1 32633",
            "MPts 1 7 2 8 3 9 Point 1 32633", "Poly 0 10 0 10 0 0 Polygon 1 32633",
            "MPts2 1 2 1 2 0 0 Point 1 32633", "PolyZ 0 4 0 4 1 3 Polygon 1 32633" },
            Rows(exports.AtRoot.Tables["_ALLPRJ_"]));
    }

    [Fact]
    public void AttributesKeepTheTypesAndValuesOfTheirFields()
    {
        DataTable roads = exports.WithDataset.Tables["Ds_Roads"];
        // The two vertex range columns come first, then the attribute fields without the geometry,
        // then Shape_Part. Opened, a date field, becomes a String column.
        Assert.Equal(new[] { "_CRDBEG_ Int32", "_CRDEND_ Int32", "OBJECTID Int64", "Kind String", "Name String", "Lanes Int16",
            "Width Single", "Speed Double", "Count Int32", "Opened String", "Shape_Part String" },
            roads.Columns.Cast<DataColumn>().Select(c => c.ColumnName + " " + c.DataType.Name));
        // Both parts of Main carry the same attribute values; only their vertex ranges and
        // Shape_Part differ.
        string main = " 1 line Main 2 7.5 50.25 100 " + new DateTime(2020, 1, 2) + " ";
        Assert.Equal(new[] { "1 3" + main + "1 of 2", "4 5" + main + "2 of 2" }, Rows(roads).Take(2));
    }

    [Fact]
    public void NullNumbersBecomeZeroAndNullDatesEmpty()
    {
        DataTable roads = exports.WithDataset.Tables["Ds_Roads"];
        // Side has a null Width (Single), Lane a null Speed (Double) and a null Opened (Date).
        Assert.Equal("6 7 2 line Side 1 0 30 5 " + new DateTime(2021, 3, 4) + " 1 of 1", string.Join(" ", roads.Rows[2].ItemArray));
        // The null Opened becomes an empty string, hence the two spaces before 1 of 1.
        Assert.Equal("8 9 3 line Lane 1 2.5 0 7  1 of 1", string.Join(" ", roads.Rows[3].ItemArray));
        // Nulls add no rows to _ALLERR_ in either export.
        Assert.Empty(exports.WithDataset.Tables["_ALLERR_"].Rows);
        Assert.Empty(exports.AtRoot.Tables["_ALLERR_"].Rows);
    }

    private static string[] Column(DataTable table, string column)
    {
        return table.Rows.Cast<DataRow>().Select(r => (string)r[column]).ToArray();
    }

    private static string[] Rows(DataTable table)
    {
        return table.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)).ToArray();
    }

    private static string[] Parts(DataTable table)
    {
        // Gives "beg-end", plus " k of n" where the table has a Shape_Part column.
        return table.Rows.Cast<DataRow>().Select(r => r["_CRDBEG_"] + "-" + r["_CRDEND_"]
            + (table.Columns.Contains("Shape_Part") ? " " + r["Shape_Part"] : "")).ToArray();
    }

    // The vertex at 1-based index i of _ALLPTS_, as "X Y Z".
    private static string Vertex(DataSet ds, int i)
    {
        DataRow vertex = ds.Tables["_ALLPTS_"].Rows[i - 1];
        Assert.Equal(i, vertex["I"]);
        return vertex["X"] + " " + vertex["Y"] + " " + vertex["Z"];
    }
}
