// Stand-in for the TPI document server that ExternalSoftwareServices asks for DST releases, release notes and
// IOM manuals. It serves a folder: "documents.json" in it lists the documents as the server describes them
// ([{ "SALES_CODE", "FILE_NAME", "PHYS_DOC_ID", "PUBL_NO", "PUBL_REV", "Category": { "ID" } }]) and each file lies
// beside it under its FILE_NAME. POST /Home/GetDocuments answers the documents of the sales code searched for,
// GET /Home/GetPDFByteArray?fileName=... the file's bytes. It listens on 127.0.0.1 only.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using PackageServer;

namespace DocumentServer
{
    public class DocumentServer : LoopbackHttpServer
    {
        private readonly string rootFolder;

        public DocumentServer(string rootFolder, int port = 0)
            : base(port)
        {
            this.rootFolder = Path.GetFullPath(rootFolder);
            this.Start();
        }

        // The address the program's setting names, to which it appends the call's name.
        public string Url => $"http://127.0.0.1:{this.Port}/Home/";

        public static void Main(string[] args)
        {
            using (var server = new DocumentServer(args.Length > 0 ? args[0] : ".", args.Length > 1 ? int.Parse(args[1]) : 8082))
            {
                Console.WriteLine($"Serving {server.rootFolder} at {server.Url}; press Enter to stop.");
                Console.ReadLine();
            }
        }

        protected override void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var documents = JArray.Parse(File.ReadAllText(Path.Combine(this.rootFolder, "documents.json")));

            if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/Home/GetDocuments")
            {
                string body;
                using (var reader = new StreamReader(request.InputStream))
                {
                    body = reader.ReadToEnd();
                }

                var salesCode = (string)JObject.Parse(body).SelectToken("searchArguments.SalesCode.SalesCode");
                var found = documents.Where(d => (string)d["SALES_CODE"] == salesCode);
                Reply(context, 200, Encoding.UTF8.GetBytes(new JArray(found).ToString()), "application/json");
            }
            else if (request.HttpMethod == "GET" && request.Url.AbsolutePath == "/Home/GetPDFByteArray"
                     && documents.Any(d => (string)d["FILE_NAME"] == request.QueryString["fileName"]))
            {
                Reply(context, 200, File.ReadAllBytes(Path.Combine(this.rootFolder, request.QueryString["fileName"])), "application/octet-stream");
            }
            else
            {
                Reply(context, 404, Encoding.UTF8.GetBytes("Not found"), "text/plain");
            }
        }
    }
}
