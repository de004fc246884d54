/*
 * Saves one Log row through a connection opened for this call and disposed when the save ends.
 */
using MiniCentralMatriculas.BDObjects;
using ServiceStack.OrmLite;

namespace MiniCentralMatriculas.Services
{
    class LogStore
    {
        /// <summary>
        /// Grava um log de importação
        /// </summary>
        public static void Save(Log log)
        {
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                db.Save(log);
            }
        }
    }
}
