/*
 * Keeps a list of courses as one JSON array in a single modelpersistence row, keyed by a constant,
 * and finds courses by id or by name. Every read loads and deserializes the whole list. Adding a
 * course rewrites the whole array: it inserts the row when the list was empty and updates it
 * otherwise.
 */
using InovarMais.Core.Extensions.Data;
using InovarMais.Core;
using ServiceStack.Text;
using System.Collections.Generic;
using ServiceStack.OrmLite;
using System;
using InovarMais.Core.Shared;
using System.Linq;
using ServiceStack;

class CursosManager
{
    /// <summary>
    /// Key of the modelpersistence row that holds the serialized list; LoadAll and AddCurso must
    /// both use it.
    /// </summary>
    const string ModelPersistenceKey = "CURSOS_MINICENTRAL";

    public class Curso
    {
        public int Id { get; set; }
        public string Nome { get; set; }
    }


    public static Curso GetCurso(int id)
    {
        return LoadAll().FirstOrDefault(x=>x.Id == id);
    }

    /// <summary>
    /// Names are compared ignoring case through ToUpper on both sides. An unknown name creates and
    /// stores a new course, so this lookup can write to the database.
    /// </summary>
    public static Curso GetCurso(string nome)
    {
        var find = LoadAll().FirstOrDefault(x => x.Nome.ToUpper() == nome.ToUpper());
        if (find != null)
            return find;
        return AddCurso(nome);
    }

    public static List<Curso> LoadAll()
    {
        var model = SQL.Q(BdItem.ADMIN, "select Model from modelpersistence where pk = @ModelPersistenceKey", 
            SQL.Parameter("ModelPersistenceKey", ModelPersistenceKey))
            .FirstCell<string>("");

        var cursos = model.FromJson<List<Curso>>();
        // A null deserialization result becomes an empty list, so callers can enumerate without
        // null checks.
        if (cursos == null)
            cursos = new List<Curso>();
        return cursos;
    }

    public static Curso AddCurso(string nome)
    {
        var cur = LoadAll();
        var find = cur.FirstOrDefault(x => x.Nome.ToUpper() == nome.ToUpper());
        if (find != null)
            return find;

        var insert = cur.Any() == false; //para não dar erros com o or and
        // The first course gets id 1000000; later ones get the highest id plus one. For example,
        // with ids 1000000 and 1000001 stored, the new course gets 1000002.
        var newCodigo = 1000000;
        if (cur.Any())
            newCodigo = cur.Max(x=>x.Id) + 1;

        var c = new Curso { Id = newCodigo, Nome = nome };
        cur.Add(c);
        // The whole list, including the new course, is serialized and written back in one
        // statement.
        var ser = cur.ToJson();
        if (insert)
        {
            SQL.X(BdItem.ADMIN, "insert into modelpersistence (pk, model) values (@ModelPersistenceKey, @lC)",
                SQL.Parameter("ModelPersistenceKey", ModelPersistenceKey),
                SQL.Parameter("lC",ser)
                );
        }
        else
        {
            SQL.X(BdItem.ADMIN, "update modelpersistence set model = @lC where pk = @ModelPersistenceKey",
                SQL.Parameter("ModelPersistenceKey", ModelPersistenceKey),
                SQL.Parameter("lC", ser)
                );
        }

        return c;
    }
}
