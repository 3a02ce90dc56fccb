/*
 * Reads records from a remote HTTP service and asks it to run server-side steps, each time with a
 * GET request whose URL is url_base, a fixed path and an id query value. Every method writes that
 * URL to the console before sending it. The three getters read the whole body and parse it with
 * Json.NET into an untyped token tree. The four generated methods send the request and close the
 * response without reading it. The only shared state is url_base.
 */
using System;
using System.Net;
using System.IO;
using Newtonsoft.Json;

namespace evvetra
{
    public static class API
    {
        /// <summary>
        /// Read once, when the class is first used, from the API_URL environment variable, with a
        /// fixed fallback. Paths are appended directly, so the value needs a trailing slash: a base
        /// plus id 42 gives &lt;base&gt;menage/get_menage?menage_id=42.
        /// </summary>
        private static string url_base = Environment.GetEnvironmentVariable("API_URL") ?? "https://housing-records.example/";

        public static object get_menage(string id)
        {

            Console.WriteLine(url_base + "menage/get_menage?menage_id=" + id);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url_base + "menage/get_menage?menage_id=" + id);
            // GetResponse blocks until the server answers and throws WebException on an error
            // status or a network failure; nothing here catches it, so the exception reaches the
            // caller.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                string json = reader.ReadToEnd();

                // Without a target type, Json.NET returns a JToken such as a JObject or JArray; it
                // is returned as object, so callers cast it or treat it as dynamic to read fields.
                dynamic the_menage = JsonConvert.DeserializeObject(json);

                return the_menage;
            }
        }

        #region PV_ETUDE

        public static object get_pv_etude(string id)
        {
            Console.WriteLine(url_base + "travaux_commissions/get_pv_etude?id=" + id);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url_base + "travaux_commissions/get_pv_etude?id=" + id);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                string json = reader.ReadToEnd();

                dynamic pv_etude = JsonConvert.DeserializeObject(json);

                return pv_etude;
            }
        }

        #endregion

        #region PV_TAS

        public static object get_pv_tas(string id)
        {
            Console.WriteLine(url_base + "travaux_commissions/get_pv_tas?id=" + id);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url_base + "travaux_commissions/get_pv_tas?id=" + id);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                string json = reader.ReadToEnd();

                dynamic pv_tas = JsonConvert.DeserializeObject(json);

                return pv_tas;
            }
        }


        #endregion

        #region Generated

        public static void PV_ETUDE_generated(string id)
        {
            Console.WriteLine(url_base + "travaux_commissions/PV_ETUDE_generated?id=" + id);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url_base + "travaux_commissions/PV_ETUDE_generated?id=" + id);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            // Closing the response frees the connection; the body is ignored, so success here
            // means only that GetResponse did not throw.
            response.Close();
        }

        public static void PV_TAS_STOCK_generated(string id)
        {
            Console.WriteLine(url_base + "travaux_commissions/PV_TAS_STOCK_generated?id=" + id);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url_base + "travaux_commissions/PV_TAS_STOCK_generated?id=" + id);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            response.Close();
        }

        public static void PV_TAS_generated(string id)
        {
            Console.WriteLine(url_base + "travaux_commissions/PV_TAS_generated?id=" + id);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url_base + "travaux_commissions/PV_TAS_generated?id=" + id);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            response.Close();
        }

        public static void PV_TAS_BONS_generated(string id)
        {
            Console.WriteLine(url_base + "travaux_commissions/PV_TAS_BONS_generated?id=" + id);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url_base + "travaux_commissions/PV_TAS_BONS_generated?id=" + id);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            response.Close();
        }

        #endregion
    }
}
