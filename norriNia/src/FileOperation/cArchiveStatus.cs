/*
 * Builds the names of daily status archive files as arch/year/month/statusDD.dat, once rooted with
 * forward slashes and once relative with backslashes.
 */
using System;

namespace norriNia.FileOperation
{
    public class cArchiveStatus : cArchiveBase
    {

        public cArchiveStatus(Byte[] data)
           : base(data)
        {
        }

        public static string GetFileName(DateTime dt)
        {
            return "/arch/" + dt.Year.ToString("0000") + "/" + dt.Month.ToString("00") + "/status" + dt.Day.ToString("00") + ".dat";
        }
        public static string GetFileNameLocal(DateTime dt)
        {
            return "arch\\" + dt.Year.ToString("0000") + "\\" + dt.Month.ToString("00") + "\\status" + dt.Day.ToString("00") + ".dat";
        }
    }
}
