using Xceed.Document.NET;
using Xceed.Words.NET;

namespace evvetra
{
    /// <summary>
    /// Process-wide shared state; each field is null until assigned.
    /// </summary>
    public static class global
    {
        public static string document;
        public static string qr_code_id;
        public static string pv_etude_id;
        public static string menage_id;
        public static string reference;
        public static string pv_tas_id;
    }
}
