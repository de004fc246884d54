/*
 * Static OrmLite data access for offers. Each method opens its own connection from DbFactory.Get
 * and disposes of it at the end, so no transaction spans two calls.
 */
using MiniCentralMatriculas.BDObjects;
using ServiceStack;
using ServiceStack.OrmLite;
using ServiceStack.Text;
using System.Collections.Generic;

namespace MiniCentralMatriculas.Services
{
    class OfertaDaRedeStore
    {
        public static OfertaDaRede GetById(int id)
        {
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                // FirstOrDefault returns null when no offer has that id.
                return db.FirstOrDefault<OfertaDaRede>(q => q.Id == id);
            }
        }

        public static List<OfertaDaRede> GetAllByYear(int anoLetivo)
        {
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                // Returns an empty list when the year has no offers.
                return db.Select<OfertaDaRede>(q => q.AnoLetivo == anoLetivo);
            }
        }

        public static void Save(OfertaDaRede oferta)
        {
            // A JSON round trip saves a detached copy; the id OrmLite assigns on insert is copied
            // back to the caller's object.
            OfertaDaRede ofertaClone = oferta.ToJson().FromJson<OfertaDaRede>();
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                db.Save(ofertaClone);
            }
            oferta.Id = ofertaClone.Id;
        }

        public static void Delete(OfertaDaRede oferta)
        {
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                db.Delete(oferta);
            }
        }
    }
}
