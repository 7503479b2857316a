// Placeholder accessors for hidden strings: each returns a marker made from its member name or id.
namespace Rennonex.Shared
{
    public static class SP
    {
        public static string fJ => nameof(fJ);
        public static string GKG => nameof(GKG);
        public static string kz => nameof(kz);
        public static string lJ => nameof(lJ);
        public static string lsv => nameof(lsv);
        public static string mfF => nameof(mfF);
        public static string nk => nameof(nk);
        public static string U3 => nameof(U3);
    }
}

namespace vJiGl01UUJfXfNWas3
{
    public static class DyyVDbaRvM1YfIq9il
    {
        public static string KX0HrYNeb(int id) => nameof(KX0HrYNeb) + id;
    }
}
