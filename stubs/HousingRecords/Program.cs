// Stand-in for the housing-records service and the QR code image service, which can't be
// reached from here. Serves the records of a JSON data file and QR code PNGs, one request at a
// time. Usage: HousingRecords <prefix such as http://localhost:8085/> <data file>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using QRCoder;

namespace HousingRecords
{
    internal class Program
    {
        // Record endpoints: path -> (section of the data file, query parameter holding the id).
        private static readonly Dictionary<string, (string section, string param)> records = new Dictionary<string, (string, string)>
        {
            { "/menage/get_menage", ("menages", "menage_id") },
            { "/travaux_commissions/get_pv_etude", ("pv_etudes", "id") },
            { "/travaux_commissions/get_pv_tas", ("pv_tas", "id") }
        };

        private static readonly string[] notification_names = { "PV_ETUDE_generated", "PV_TAS_generated", "PV_TAS_STOCK_generated", "PV_TAS_BONS_generated" };

        private static void Main(string[] args)
        {
            JsonNode data = JsonNode.Parse(File.ReadAllText(args[1]));
            JsonSerializerOptions json_options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("listening on " + args[0]);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                string name = path.StartsWith("/travaux_commissions/") ? path.Substring("/travaux_commissions/".Length) : null;
                string id = context.Request.QueryString[records.ContainsKey(path) ? records[path].param : "id"];

                int status = 404;
                string type = "text/plain; charset=utf-8";
                byte[] body = Encoding.UTF8.GetBytes("not found: " + path + " " + id);

                if (context.Request.HttpMethod == "GET" && !string.IsNullOrEmpty(id))
                {
                    if (records.ContainsKey(path))
                    {
                        JsonNode record = data[records[path].section]?[id];
                        if (record != null)
                        {
                            status = 200;
                            type = "application/json; charset=utf-8";
                            body = Encoding.UTF8.GetBytes(record.ToJsonString(json_options));
                        }
                    }
                    else if (Array.IndexOf(notification_names, name) >= 0)
                    {
                        Console.WriteLine(name + " " + id);
                        status = 200;
                        body = Encoding.UTF8.GetBytes("ok");
                    }
                    else if (path == "/qr_code/generate_img")
                    {
                        status = 200;
                        type = "image/png";
                        body = new PngByteQRCode(new QRCodeGenerator().CreateQrCode(id, QRCodeGenerator.ECCLevel.Q)).GetGraphic(10);
                    }
                }

                context.Response.StatusCode = status;
                context.Response.ContentType = type;
                try
                {
                    // Close(body, false) sets the length and sends the body; a client that went
                    // away must not stop the server.
                    context.Response.Close(body, false);
                }
                catch (HttpListenerException)
                {
                }
            }
        }
    }
}
