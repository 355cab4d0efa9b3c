// Stand-in for the DevExpress XtraReports renderer: no PDF engine; ExportToPdf writes the loaded layout
// and the data source (a DataSet as its XML), so that the bytes follow the input.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using DevExpress.XtraReports.Parameters;

namespace DevExpress.XtraReports.Parameters
{
    public class Parameter
    {
        public string Name { get; set; }
        public Type Type { get; set; }
        public object Value { get; set; }
        public bool Visible { get; set; }
    }
}

namespace DevExpress.XtraReports.UI
{
    public class XtraReport
    {
        private byte[] _layout = new byte[0];

        public List<Parameter> Parameters { get; } = new List<Parameter>();

        public object DataSource { get; set; }

        public void LoadLayout(Stream stream)
        {
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                _layout = copy.ToArray();
            }
        }

        public void CreateDocument() { }

        public void ExportToPdf(Stream stream)
        {
            stream.Write(_layout, 0, _layout.Length);
            DataSet ds = DataSource as DataSet;
            byte[] data = Encoding.UTF8.GetBytes(ds != null ? ds.GetXml() : Convert.ToString(DataSource));
            stream.Write(data, 0, data.Length);
        }
    }
}
