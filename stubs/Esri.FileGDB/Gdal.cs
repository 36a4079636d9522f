// Stand-in for Esri's FileGDB .NET API: the calls into GDAL's C API (Debian's libgdal32, its
// OpenFileGDB driver) that do the reading for this replacement.
using System;
using System.Runtime.InteropServices;

namespace Esri.FileGDB
{
    internal static class Gdal
    {
        private const string Lib = "libgdal.so.32";
        internal const uint OfVector = 0x04;
        internal const uint OfVerboseError = 0x40;

        [DllImport(Lib)] internal static extern void GDALAllRegister();
        [DllImport(Lib)] internal static extern IntPtr GDALOpenEx(string path, uint flags, string[] drivers, IntPtr options, IntPtr siblings);
        [DllImport(Lib)] internal static extern void GDALClose(IntPtr dataset);
        [DllImport(Lib)] internal static extern IntPtr GDALDatasetGetLayerByName(IntPtr dataset, string name);
        [DllImport(Lib)] private static extern IntPtr CPLGetLastErrorMsg();

        [DllImport(Lib)] internal static extern int OGR_L_SetAttributeFilter(IntPtr layer, string where);
        [DllImport(Lib)] internal static extern void OGR_L_ResetReading(IntPtr layer);
        [DllImport(Lib)] internal static extern IntPtr OGR_L_GetNextFeature(IntPtr layer);
        [DllImport(Lib)] internal static extern long OGR_L_GetFeatureCount(IntPtr layer, int force);

        [DllImport(Lib)] internal static extern void OGR_F_Destroy(IntPtr feature);
        [DllImport(Lib)] internal static extern long OGR_F_GetFID(IntPtr feature);
        [DllImport(Lib)] internal static extern int OGR_F_GetFieldIndex(IntPtr feature, string name);
        [DllImport(Lib)] internal static extern int OGR_F_IsFieldSetAndNotNull(IntPtr feature, int field);
        [DllImport(Lib)] internal static extern int OGR_F_GetFieldAsInteger(IntPtr feature, int field);
        [DllImport(Lib)] internal static extern double OGR_F_GetFieldAsDouble(IntPtr feature, int field);
        [DllImport(Lib)] private static extern IntPtr OGR_F_GetFieldAsString(IntPtr feature, int field);
        [DllImport(Lib)] internal static extern int OGR_F_GetFieldAsDateTime(IntPtr feature, int field, out int year, out int month, out int day, out int hour, out int minute, out int second, out int timeZone);
        [DllImport(Lib)] internal static extern IntPtr OGR_F_GetGeometryRef(IntPtr feature);

        [DllImport(Lib)] internal static extern int OGR_G_GetGeometryType(IntPtr geometry);
        [DllImport(Lib)] internal static extern int OGR_GT_Flatten(int type);
        [DllImport(Lib)] internal static extern int OGR_G_Is3D(IntPtr geometry);
        [DllImport(Lib)] internal static extern int OGR_G_GetGeometryCount(IntPtr geometry);
        [DllImport(Lib)] internal static extern IntPtr OGR_G_GetGeometryRef(IntPtr geometry, int index);
        [DllImport(Lib)] internal static extern int OGR_G_GetPointCount(IntPtr geometry);
        [DllImport(Lib)] internal static extern double OGR_G_GetX(IntPtr geometry, int index);
        [DllImport(Lib)] internal static extern double OGR_G_GetY(IntPtr geometry, int index);
        [DllImport(Lib)] internal static extern double OGR_G_GetZ(IntPtr geometry, int index);
        [DllImport(Lib)] internal static extern void OGR_G_GetEnvelope3D(IntPtr geometry, out Envelope envelope);

        internal static string LastError()
        {
            return Marshal.PtrToStringUTF8(CPLGetLastErrorMsg());
        }

        internal static string GetFieldAsString(IntPtr feature, int field)
        {
            return Marshal.PtrToStringUTF8(OGR_F_GetFieldAsString(feature, field));
        }
    }
}
