// Stand-in for LorsaRix.Update's update site (webAddress) and for the page that its internet check
// fetches, neither of which can be reached from here. Point the program at it with http_proxy.
// Usage: UpdateServer.exe PORT DATAFOLDER
// An update set for a product is the folder DATAFOLDER/<ProductID>; the log records go to
// DATAFOLDER/log.txt.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UpdateServer
{
    class Program
    {
        static string dataFolder;

        static void Main(string[] args)
        {
            dataFolder = Path.GetFullPath(args[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://+:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Update server stand-in on port " + args[0] + ", data in " + dataFolder);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        static void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            Console.WriteLine(request.HttpMethod + " " + request.Url);
            switch (path.ToLowerInvariant())
            {
                case "/":
                    Answer(response, "OK");
                    return;
                case "/api/update/isupdating":
                    Answer(response, JsonConvert.SerializeObject(!Directory.Exists(ProductFolder(ReadPayload(request, "UPDATE_SECRET_KEY_PLACEHOLDER_01")))));
                    return;
                case "/api/update/updatelinks":
                    Answer(response, JsonConvert.SerializeObject(JsonConvert.SerializeObject(UpdateLinks(request))));
                    return;
                case "/api/update/log":
                case "/api/update/logupdate":
                    File.AppendAllText(Path.Combine(dataFolder, "log.txt"),
                        path.Substring("/api/update/".Length) + " " + ReadPayload(request, "UPDATE_SECRET_KEY_PLACEHOLDER_02") + Environment.NewLine);
                    Answer(response, "true");
                    return;
            }
            string file = Path.GetFullPath(Path.Combine(dataFolder, Uri.UnescapeDataString(path.TrimStart('/'))));
            if (request.HttpMethod != "GET" || !file.StartsWith(dataFolder + Path.DirectorySeparatorChar) || !File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }
            SendFile(request, response, file);
        }

        static object[] UpdateLinks(HttpListenerRequest request)
        {
            string productID = ReadPayload(request, "UPDATE_SECRET_KEY_PLACEHOLDER_01");
            string folder = ProductFolder(productID);
            if (!Directory.Exists(folder))
            {
                return new object[0];
            }
            string site = "http://" + request.UserHostName + "/";
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(file => (object)new
            {
                ProductID = productID,
                FileNamePath = file.Substring(folder.Length + 1),
                ModificationDate = File.GetLastWriteTime(file),
                Size = new FileInfo(file).Length,
                FileVersion = FileVersionInfo.GetVersionInfo(file).FileVersion,
                Link = site + string.Join("/", file.Substring(dataFolder.Length + 1).Split(Path.DirectorySeparatorChar).Select(Uri.EscapeDataString))
            }).ToArray();
        }

        static string ProductFolder(string productID)
        {
            string folder = Path.GetFullPath(Path.Combine(dataFolder, productID));
            if (Path.GetDirectoryName(folder) != dataFolder)
            {
                throw new ArgumentException("Not a product: " + productID);
            }
            return folder;
        }

        // The client posts {'Pr':'<base64>'}: its text encrypted with AES (zero IV, PKCS7) under the key.
        static string ReadPayload(HttpListenerRequest request, string key)
        {
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            byte[] cipher = Convert.FromBase64String((string)JObject.Parse(body)["Pr"]);
            using (var aes = Aes.Create())
            {
                aes.Key = Encoding.ASCII.GetBytes(key);
                aes.IV = new byte[16];
                using (var decryptor = aes.CreateDecryptor())
                {
                    return Encoding.ASCII.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
        }

        static void Answer(HttpListenerResponse response, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        // Sends the file, or its rest from a "Range: bytes=N-" on, as the downloader resumes.
        static void SendFile(HttpListenerRequest request, HttpListenerResponse response, string file)
        {
            byte[] bytes = File.ReadAllBytes(file);
            int from = 0;
            string range = request.Headers["Range"];
            if (range != null && range.StartsWith("bytes=") && range.EndsWith("-"))
            {
                from = int.Parse(range.Substring(6, range.Length - 7));
                response.StatusCode = 206;
                response.AddHeader("Content-Range", "bytes " + from + "-" + (bytes.Length - 1) + "/" + bytes.Length);
            }
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = bytes.Length - from;
            response.OutputStream.Write(bytes, from, bytes.Length - from);
        }
    }
}
