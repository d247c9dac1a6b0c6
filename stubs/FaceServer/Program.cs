// Stand-in for the face-recognition server (its /facerecog and /Campaign calls) and, on the same
// listener, for the lock switches (zeroconf switches and relay boards). Every answer is computed
// from the data file and the request, with the program's own classes of src/faceapis.cs.
// Face matching is not rebuilt: an image matches an enrolled face when its bytes are the same.
// Start: dotnet run --project stubs/FaceServer -- PORT DATAFILE
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static FaceRecognition.faceapis;

namespace FaceServer
{
    /// <summary>
    /// Serves requests one at a time on a loopback HttpListener and answers every path with JSON:
    /// the zeroconf and relay paths record a switch state in memory and echo it, while other paths
    /// read a request object that is base64-decoded from its data_arr field, except on the
    /// face-compare and resend paths, which take the body as plain JSON. The resend path only
    /// checks that the email is known; every other call first needs an account whose email and pass
    /// both match, then answers from that account's campaigns, faces or locks. Lock states and
    /// per-id QR scan counts change only in memory: an id is let in while its count is below
    /// accessedmax, so with accessedmax 2 the third scan is refused and the count stays 2. Any
    /// thrown exception becomes an error answer carrying its message.
    /// </summary>
    public class campaignitem
    {
        public string campaign { get; set; }
        public string[] ids { get; set; }
    }

    public class faceitem
    {
        public string campaign { get; set; }
        public string name { get; set; }
        public string id { get; set; }
        public string image { get; set; }
    }

    public class lockitem
    {
        public string id { get; set; }
        public string name { get; set; }
        public string stationid { get; set; }
        public string address { get; set; }
        public string port { get; set; }
        public string deviceid { get; set; }
        public string state { get; set; }
    }

    public class account
    {
        public string email { get; set; }
        public string pass { get; set; }
        public string[] emails { get; set; }
        public campaignitem[] campaigns { get; set; }
        public faceitem[] faces { get; set; }
        public lockitem[] locks { get; set; }
    }

    public class datafile
    {
        public account[] accounts { get; set; }
        public Int32 accessedmax { get; set; }
    }

    public class Program
    {
        static datafile data;
        static Dictionary<string, Int32> accessed = new Dictionary<string, Int32>();
        static Dictionary<string, string> switches = new Dictionary<string, string>();

        public static void Main(string[] args)
        {
            data = JsonConvert.DeserializeObject<datafile>(File.ReadAllText(args[1]));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("listening on http://127.0.0.1:" + args[0] + "/");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string answer;
                try
                {
                    answer = handle(context.Request.Url.AbsolutePath, new StreamReader(context.Request.InputStream).ReadToEnd());
                }
                catch (Exception e)
                {
                    answer = error(e.Message);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        static string error(string errcode)
        {
            return JsonConvert.SerializeObject(new setlocklresponse { status = "error", errcode = errcode });
        }

        static string handle(string path, string body)
        {
            if (path == "/zeroconf/switch")
            {
                JObject sw = JObject.Parse(body);
                string deviceid = (string)sw["deviceid"];
                switches[deviceid] = (string)sw["data"]["switch"];
                return JsonConvert.SerializeObject(new { deviceid, @switch = switches[deviceid] });
            }
            if (path.StartsWith("/@1") || path.StartsWith("/@2"))
            {
                string relay = path.Substring(3);
                switches["relay" + relay] = path[2] == '1' ? "on" : "off";
                return JsonConvert.SerializeObject(new { relay, state = switches["relay" + relay] });
            }

            bool plain = path == "/facerecog/facescanchkb64api.php" || path == "/Campaign/b4trackqrresendapps.php";
            string json = plain ? body : Encoding.UTF8.GetString(Convert.FromBase64String(JsonConvert.DeserializeObject<requestend>(body).data_arr));

            if (path == "/Campaign/b4trackqrresendapps.php")
            {
                string email = JsonConvert.DeserializeObject<getresendpassrequest>(json).email;
                return JsonConvert.SerializeObject(new geresendpassresponse { status = data.accounts.Any(a => a.email == email) ? "ok" : "error" });
            }

            getemailrequest login = JsonConvert.DeserializeObject<getemailrequest>(json);
            account acc = data.accounts.FirstOrDefault(a => a.email == login.email && a.pass == login.pass);
            if (acc == null)
            {
                return error("wrong email or pass");
            }

            switch (path)
            {
                case "/facerecog/faceapi8_sa_client2.php":
                    return JsonConvert.SerializeObject(new getemailresponse { status = "ok", maxcount = acc.emails.Length, data = acc.emails });

                case "/facerecog/faceapi10_sa_client_face.php":
                    string[] campaigns = acc.campaigns.Select(c => c.campaign).ToArray();
                    return JsonConvert.SerializeObject(new getcampaignresponse { status = "ok", maxcount = campaigns.Length, data = campaigns });

                case "/facerecog/faceapi11_sa_client.php":
                    string campaign = JsonConvert.DeserializeObject<getidcampaignrequest>(json).campaign;
                    string[] ids = acc.campaigns.Where(c => c.campaign == campaign).SelectMany(c => c.ids).ToArray();
                    return JsonConvert.SerializeObject(new getidcampaignresponse { status = "ok", maxcount = ids.Length, data = new idnresult { campaign = ids.Select(i => campaign).ToArray(), id = ids } });

                case "/facerecog/facescanchkb64api.php":
                    getcomparerequest compare = JsonConvert.DeserializeObject<getcomparerequest>(json);
                    byte[] image = Convert.FromBase64String(compare.imgencoded);
                    result[] matches = acc.faces.Where(f => f.campaign == compare.campaign && Convert.FromBase64String(f.image).SequenceEqual(image)).Select(f => new result { name = f.name, id = f.id }).ToArray();
                    return JsonConvert.SerializeObject(new getcompareresponse2 { status = "ok", statusmsg = matches.Length > 0 ? "match" : "no match", matchmax = matches.Length, result = matches });

                case "/facerecog/faceapi242_sa_client_sid.php":
                    string sid = JsonConvert.DeserializeObject<getlockrequest>(json).sid;
                    lockitem[] locks = acc.locks.Where(l => l.stationid == sid).ToArray();
                    string[,] rows = new string[locks.Length, 6];
                    for (int ii = 0; ii < locks.Length; ii++)
                    {
                        string[] row = { locks[ii].id, locks[ii].name, locks[ii].address, locks[ii].port, locks[ii].deviceid, locks[ii].state };
                        for (int jj = 0; jj < 6; jj++) rows[ii, jj] = row[jj];
                    }
                    return JsonConvert.SerializeObject(new getlocklresponse { status = "ok", maxcount = locks.Length, data = rows });

                case "/facerecog/updatelokcstateapi.php":
                    setlockrequest set = JsonConvert.DeserializeObject<setlockrequest>(json);
                    lockitem found = acc.locks.FirstOrDefault(l => l.id == set.id);
                    if (found == null)
                    {
                        return error("unknown lock");
                    }
                    found.state = set.state;
                    return JsonConvert.SerializeObject(new setlocklresponse { status = "ok" });

                case "/Campaign/qrscanchkthinapi.php":
                    string id = JsonConvert.DeserializeObject<getidrequest>(json).id;
                    campaignitem qr = acc.campaigns.FirstOrDefault(c => c.ids.Contains(id));
                    if (qr == null)
                    {
                        return JsonConvert.SerializeObject(new getidresponse { status = "error", statusmsg = "unknown id", cemail = acc.email, accessedmax = data.accessedmax });
                    }
                    accessed.TryGetValue(id, out Int32 count);
                    bool letin = count < data.accessedmax;
                    accessed[id] = letin ? count + 1 : count;
                    return JsonConvert.SerializeObject(new getidresponse { status = letin ? "ok" : "error", statusmsg = letin ? "let in" : "refused: accessed the most times", qrtyp = qr.campaign, cemail = acc.email, accessed = accessed[id], accessedmax = data.accessedmax });
            }

            return error("unknown call " + path);
        }
    }
}
