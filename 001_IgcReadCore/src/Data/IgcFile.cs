/*
 * Groups the result of one parse: header info, declared task, ordered fixes and path data, all
 * four created in the constructor so that none of them starts null.
 */
using System.Collections.Generic;

namespace IgcReadCore.Data
{
    public class IgcFile
    {
        public IgcInfo Info { get; set; }
        public IgcTask DeclaredTask { get; set; }

        public List<IgcFix> Fixes { get; set; }

        public IgcFilePathData PathData { get; set; }

        public IgcFile()
        {
            Info = new IgcInfo();
            DeclaredTask = new IgcTask();
            Fixes = new List<IgcFix>();
            PathData = new IgcFilePathData();
        }
    }
}
