/// <summary>
/// Lista de nomes de elementos
/// </summary>
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema = false)]
public enum ItemsChoiceType
{
    /// <summary>
    /// The member names are the element names themselves, so renaming one changes which element it
    /// picks out when serialized; the type is kept out of generated schemas.
    /// </summary>
    AndarLado,

    Apelido,

    CodigoDiCoFreResidencia,

    Cp3,

    Cp4,

    DataNascimento,

    Email,

    FormacaoAcademica,

    LocalPostal,

    Morada,

    Nacionalidade,

    NaturalidadePais,

    NomeProprio,

    NumDoc,

    NumPorta,

    Profissao,

    SituacaoEmprego,

    TelfFixo,

    TelfMovel,

    TelfTrab,

    TipoDoc,
}
