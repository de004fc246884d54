using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;
using System;

namespace MiniCentralMatriculas.BDObjects
{
    /// <summary>
    /// Audit log table; InitDB widens a varchar LogText to TEXT, and an nvarchar one to NTEXT.
    /// </summary>
    [Schema("dbo")]
    [Alias("MINICM_Log")]
    class Log
    {
        [AutoIncrement]
        public int Id { get; set; }
        public DateTime Data { get; set; }
        public string LogText { get; set; }
        public Log()
        {
        }
     
    }
}
