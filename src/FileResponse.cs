/*
 * Pairs a file's content string with its format string.
 */
using System.Web;
using System.Web.Services;
using Newtonsoft.Json;
using System.Data.SqlClient;

namespace VendorSystemService
{
    public class FileResponse
    {
        public string File;
        public string Format;
    }
}
