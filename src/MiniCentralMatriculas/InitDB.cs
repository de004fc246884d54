using System;
using InovarMais.Core;
using ServiceStack.OrmLite;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using InovarMais.Core.Extensions.Data;
using MiniCentralMatriculas.BDObjects;

namespace MiniCentralMatriculas
{
    /// <summary>
    /// Creates the tables and brings an existing database schema up to date; each step must be safe
    /// to run again.
    /// </summary>
    class InitDB
    {
        public static void Start()
        {
            using (IDbConnection db = DbFactory.Get.OpenDbConnection())
            {
                // CreateTable leaves existing tables untouched, so new columns on old databases
                // need the AddColumnIfNotExists calls below.
                db.CreateTable<Candidatura>();
                
                db.CreateTable<CandidaturasCab>();
                
                db.CreateTable<OfertaDaRede>();

                db.CreateTable<Log>();

                db.AddColumnIfNotExists<Candidatura>(x => x.ColocadoNoUltimoRecalculo);
                db.AddColumnIfNotExists<Candidatura>(x => x.Hash);
                db.AddColumnIfNotExists<Candidatura>(x => x.MudouDeCurso);

                


                //TABLE MINICM_Log
                //============================================
                //alterar o tipo de coluna logtext para permitir mais texto
                var TipoColunaLog = DbFactory.CnnString.Q("SELECT DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'MINICM_Log' AND COLUMN_NAME = 'logtext'", SQL.EmptyParam).FirstCell("");
                // Compares in lower case so that both varchar and nvarchar are converted; nvarchar
                // goes to NTEXT so that its Unicode text is kept.
                if (TipoColunaLog.ToLower().Contains("varchar"))
                {
                    db.ExecuteSql("ALTER TABLE minicm_log ALTER COLUMN logtext " + (TipoColunaLog.ToLower() == "nvarchar" ? "NTEXT" : "TEXT"));
                }

                //TABLE MINICM_Candidatura
                //============================================
                //Adiciona nova data:
                //adicionar a coluna Anocurricular a tabela de MINICM_Candidatura
                //corrigir os registos que tem minicm_candidaturacab.Anocurricular = 0
                //eliminar a coluna minicm_candidaturacab.Anocurricular
                if (!db.TableHasColumn("MINICM_Candidatura", "AnoCurricular"))
                {
                    // The order matters: add the line column, copy values from the header, then
                    // drop the header column, or the data is lost.
                    db.AddColumnIfNotExists<Candidatura>(x => x.AnoCurricular);
                    ////passar o valor para a nova coluna
                    db.ExecuteSql("update minicm_candidatura set AnoCurricular = c.AnoCurricular from MINICM_Candidatura l join MINICM_CandidaturasCab c on l.IdCandidaturasCab = c.Id");
                    db.ExecuteSql("alter table MINICM_CandidaturasCab drop column AnoCurricular");


                    // The default constraint has a generated name, so it is looked up by prefix
                    // before the column type can be changed.
                    var ConstraintName = DbFactory.CnnString.Q("SELECT name AS ConstraintName FROM sys.default_constraints where name like 'DF__MINICM_Ca__IdMat__%'", SQL.EmptyParam);

                    if (ConstraintName.Rows.Count > 0)
                    {
                        db.ExecuteSql("ALTER TABLE MINICM_CandidaturasCab DROP CONSTRAINT " + ConstraintName.Rows[0][0] + ";");
                        db.ExecuteSql("alter table MINICM_CandidaturasCab alter column IdMatriculaDoPortal varchar(255);");

                    }
                }


                // Older rows have only a course name; each distinct name is registered as a course
                // and its code written back to the rows.
                var CandidaturasSemCurso = db.Select<Candidatura>(x => x.CodigoCurso == 0).FindAll(x => !string.IsNullOrEmpty(x.NomeCurso));
                if (CandidaturasSemCurso.Any())
                {
                    CandidaturasSemCurso.Select(x => x.NomeCurso).Distinct().ToList().ForEach(x => CursosManager.AddCurso(x));

                    var CursosConfigurados = CursosManager.LoadAll();

                    foreach (var candidatura in CandidaturasSemCurso)
                    {
                        // Names match ignoring case, as AddCurso registered or found them.
                        candidatura.CodigoCurso = CursosConfigurados.FirstOrDefault(x => x.Nome.ToUpper() == candidatura.NomeCurso.ToUpper()).Id;
                        db.Save(candidatura);
                    }

                    // This covers every offer with Curso 0; one whose course name matched no
                    // registered course keeps Curso 0.
                    foreach (var oferta in db.Select<OfertaDaRede>(x => x.Curso == 0))
                    {
                        oferta.Curso = CursosConfigurados.FirstOrDefault(x => x.Nome == oferta.NomeCurso)?.Id ?? 0;
                        db.Save(oferta);
                    } 

                }



            }
        }
    }
}
