/*
 * Stand-in for the solar-system simulator web service, which renders views of the solar system and
 * cannot be had here. It listens on 127.0.0.1 at the port given as its argument (0 or none: a free
 * one), prints the port it took and each request it answers, and answers GET /cgi-bin/wspace with
 * an 800x450 PNG picture drawn from the query: dark sky, with the target and viewpoint ids, the
 * date and time, the field of view or body size and the options that the query asks for written
 * on it. A query without tbody or vbody gets 400. Requests may come straight or, when the program
 * takes it for its proxy, with the whole address in the request line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SimulatorService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 0);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try
                    {
                        Answer(client.GetStream());
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        private static void Answer(NetworkStream stream)
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            string[] request = (reader.ReadLine() ?? "").Split(' ');
            while (!string.IsNullOrEmpty(reader.ReadLine()))
            {
            }
            string target = request.Length > 1 ? request[1] : "/";
            Uri address = new Uri(new Uri("http://127.0.0.1/"), target);
            Dictionary<string, string> query = new Dictionary<string, string>();
            foreach (string pair in address.Query.TrimStart('?').Split('&'))
            {
                string[] parts = pair.Split(new char[] { '=' }, 2);
                if (parts[0] != "")
                    query[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
            }
            int status = 200;
            byte[] body;
            string type = "image/png";
            if (request[0] != "GET" || address.AbsolutePath != "/cgi-bin/wspace")
                status = 404;
            else if (!query.ContainsKey("tbody") || !query.ContainsKey("vbody"))
                status = 400;
            if (status == 200)
            {
                body = Draw(query);
            }
            else
            {
                body = Encoding.ASCII.GetBytes(status == 404 ? "Not found\n" : "tbody and vbody are needed\n");
                type = "text/plain";
            }
            Console.WriteLine(request[0] + " " + target + " " + status);
            string head = "HTTP/1.1 " + status + (status == 200 ? " OK" : status == 400 ? " Bad Request" : " Not Found") +
                "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
            byte[] headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(body, 0, body.Length);
        }

        private static string Get(Dictionary<string, string> query, string name)
        {
            string value;
            return query.TryGetValue(name, out value) ? value : "?";
        }

        private static byte[] Draw(Dictionary<string, string> query)
        {
            List<string> lines = new List<string>();
            lines.Add("Target " + query["tbody"] + " seen from " + query["vbody"]);
            lines.Add(string.Format("{0}-{1}-{2} {3}:{4} UTC", Get(query, "year"), Get(query, "month"), Get(query, "day"),
                Get(query, "hour"), Get(query, "minute").PadLeft(2, '0')));
            if (Get(query, "fovmul") == "-1")
                lines.Add("Body size: " + Get(query, "bfov") + "% of image width");
            else
                lines.Add("Field of view: " + Get(query, "rfov") + " degrees");
            List<string> options = new List<string>();
            if (Get(query, "porbs") == "1")
                options.Add("orbits");
            if (Get(query, "brite") == "1")
                options.Add("brightened");
            if (Get(query, "showsc") == "1")
                options.Add("spacecraft");
            if (options.Count > 0)
                lines.Add("Shown: " + string.Join(", ", options.ToArray()));
            using (Bitmap picture = new Bitmap(800, 450))
            using (Graphics graphics = Graphics.FromImage(picture))
            using (Font font = new Font(FontFamily.GenericSansSerif, 20))
            using (MemoryStream png = new MemoryStream())
            {
                graphics.Clear(Color.FromArgb(5, 8, 30));
                for (int i = 0; i < lines.Count; i++)
                    graphics.DrawString(lines[i], font, Brushes.White, 30, 30 + 40 * i);
                picture.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }
    }
}
