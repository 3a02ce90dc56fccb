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
        // Scheme and host of the QR code image downloads; unset, each keeps its own.
        internal static string qr_code_url = System.Environment.GetEnvironmentVariable("QR_CODE_URL");
    }
}
