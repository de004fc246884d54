// Stand-in for InovarAlunos.Commons, which no registry serves: the deep copy the module calls.
namespace InovarAlunos.Commons
{
    public static class Extensions
    {
        public static T Clone<T>(this T source)
        {
            return (T)InovarMais.Core.DeepCopy.Copy(source);
        }
    }
}
