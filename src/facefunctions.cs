/*
 * Client calls to the remote face-recognition server, a direct switch call to network lock
 * devices, local credential storage, and camera enumeration. Most server calls build a faceapis
 * request and serialize it to JSON. They Base64-encode its UTF-8 bytes, wrap that in {"data_arr":
 * ...} and POST it to the server base plus a resource path. facecompare and getresendpass send
 * their JSON unwrapped. Every call makes its own RestClient, which the using declaration disposes
 * when the method returns. The raw response content comes back without any status check, so
 * callers must parse it and read status and errcode themselves. savepass/openpass and
 * savepass0/openpass0 are matched pairs: each reads exactly the line layout its partner writes,
 * through encodepass and decodepass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using static FaceRecognition.faceapis;
using RestSharp;
using System.Text;
using DirectShowLib;
using OpenCvSharp;

namespace FaceRecognition
{
    class facefunctions
    {
        /// <summary>
        /// Reads the environment variable on every access, so changing it affects the next call; if
        /// it is unset, the built-in default host is used.
        /// </summary>
        static string server { get { return Environment.GetEnvironmentVariable("FACERECOG_SERVER") ?? "https://www.melveria.example"; } }

        /// <summary>
        /// Posts the email and pass in the data_arr envelope to the /facerecog base and returns the
        /// response body text unparsed.
        /// </summary>
        public static string getemaillist(string email, string pass)
        {
            string Base64Encoded;
            string req = server + "/facerecog";

            faceapis.getemailrequest compareitem = new faceapis.getemailrequest();
            RestRequest request = new RestRequest();

            compareitem.email = email;
            compareitem.pass = pass;

            var json = JsonConvert.SerializeObject(compareitem);
            // The envelope holds Base64 of the UTF-8 JSON, so non-ASCII characters in email or
            // pass survive the encoding.
            Base64Encoded = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json));
            request.Method = Method.Post;
            request.Resource = "/faceapi8_sa_client2.php";
            string json1 = JsonConvert.SerializeObject(new { data_arr = Base64Encoded });

            using var _client_pri = new RestClient(req);

            request.RequestFormat = DataFormat.Json;
            request.AddHeader("Content-Type", "application/json");
            // The body is the already-serialized envelope string, so it is not built from
            // compareitem again.
            request.AddJsonBody(json1);
            request.AddHeader("X-Requested-With", "XMLHttpRequest");
            // Execute returns a response object instead of throwing on HTTP failures; Content is
            // whatever body came back.
            RestResponse response = _client_pri.Execute(request);

            return response.Content;

        }

        /// <summary>
        /// Same envelope pattern as getemaillist, posted to the campaign-list resource.
        /// </summary>
        public static string getcampaignlist(string email, string pass)
        {
            string Base64Encoded;
            string req = server + "/facerecog";

            faceapis.getcampaignrequest compareitem = new faceapis.getcampaignrequest();
            RestRequest request = new RestRequest();

            compareitem.email = email;
            compareitem.pass = pass;

            var json = JsonConvert.SerializeObject(compareitem);
            Base64Encoded = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json));
            request.Method = Method.Post;
            request.Resource = "/faceapi10_sa_client_face.php";
            string json1 = JsonConvert.SerializeObject(new { data_arr = Base64Encoded });

            using var _client_pri = new RestClient(req);

            request.RequestFormat = DataFormat.Json;
            request.AddHeader("Content-Type", "application/json");
            request.AddJsonBody(json1);
            request.AddHeader("X-Requested-With", "XMLHttpRequest");
            RestResponse response = _client_pri.Execute(request);

            return response.Content;

        }

        /// <summary>
        /// Same envelope pattern, with the campaign name added to the request.
        /// </summary>
        public static string getidcampaignlist(string email, string pass, string campaign)
        {
            string Base64Encoded;
            string req = server + "/facerecog";

            faceapis.getidcampaignrequest compareitem = new faceapis.getidcampaignrequest();
            RestRequest request = new RestRequest();

            compareitem.email = email;
            compareitem.pass = pass;
            compareitem.campaign = campaign;


            var json = JsonConvert.SerializeObject(compareitem);
            Base64Encoded = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json));
            request.Method = Method.Post;
            request.Resource = "/faceapi11_sa_client.php";
            string json1 = JsonConvert.SerializeObject(new { data_arr = Base64Encoded });

            using var _client_pri = new RestClient(req);

            request.RequestFormat = DataFormat.Json;
            request.AddHeader("Content-Type", "application/json");
            request.AddJsonBody(json1);
            request.AddHeader("X-Requested-With", "XMLHttpRequest");
            RestResponse response = _client_pri.Execute(request);

            return response.Content;

        }

        /// <summary>
        /// Unlike the other /facerecog calls, this sends the getcomparerequest JSON directly with
        /// no Base64 or data_arr wrapping.
        /// </summary>
        public static string facecompare(string email, string pass, string apitype, string campaign, string refno, Int32 stationid, string imgencoded)
        {
            string req = server + "/facerecog";

            faceapis.getcomparerequest compareitem = new faceapis.getcomparerequest();
            RestRequest request = new RestRequest();

            compareitem.email = email;
            compareitem.pass = pass;
            compareitem.apitype = apitype;
            compareitem.campaign = campaign;
            compareitem.refno = refno;
            compareitem.stationid = stationid;
            compareitem.imgencoded = imgencoded;


            var json = JsonConvert.SerializeObject(compareitem);

            request.Method = Method.Post;
            request.Resource = "/facescanchkb64api.php";

            using var _client_pri = new RestClient(req);


            request.RequestFormat = DataFormat.Json;
            request.AddHeader("Content-Type", "application/json");
            request.AddJsonBody(json);
            request.AddHeader("X-Requested-With", "XMLHttpRequest");
            RestResponse response = _client_pri.Execute(request);

            return response.Content;

        }

        /// <summary>
        /// Envelope pattern with id and state set; location stays null in the serialized JSON.
        /// </summary>
        public static string setlockstate(string email, string pass, string id, string state)
        {
            string Base64Encoded;
            string req = server + "/facerecog";

            faceapis.setlockrequest compareitem = new faceapis.setlockrequest();
            RestRequest request = new RestRequest();

            compareitem.email = email;
            compareitem.pass = pass;
            compareitem.id = id;
            compareitem.state = state;

            var json = JsonConvert.SerializeObject(compareitem);
            Base64Encoded = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json));
            request.Method = Method.Post;
            request.Resource = "/updatelokcstateapi.php";
            string json1 = JsonConvert.SerializeObject(new { data_arr = Base64Encoded });

            using var _client_pri = new RestClient(req);

            request.RequestFormat = DataFormat.Json;
            request.AddHeader("Content-Type", "application/json");
            request.AddJsonBody(json1);
            request.AddHeader("X-Requested-With", "XMLHttpRequest");
            RestResponse response = _client_pri.Execute(request);

            return response.Content;

        }

        /// <summary>
        /// The stationid argument travels under the key sid.
        /// </summary>
        public static string getlocks(string email, string pass, string stationid)
        {
            string Base64Encoded;
            string req = server + "/facerecog";

            faceapis.getlockrequest compareitem = new faceapis.getlockrequest();
            RestRequest request = new RestRequest();

            compareitem.email = email;
            compareitem.pass = pass;
            compareitem.sid = stationid;

            var json = JsonConvert.SerializeObject(compareitem);
            Base64Encoded = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json));
            request.Method = Method.Post;
            request.Resource = "/faceapi242_sa_client_sid.php";
            string json1 = JsonConvert.SerializeObject(new { data_arr = Base64Encoded });

            using var _client_pri = new RestClient(req);

            request.RequestFormat = DataFormat.Json;
            request.AddHeader("Content-Type", "application/json");
            request.AddJsonBody(json1);
            request.AddHeader("X-Requested-With", "XMLHttpRequest");
            RestResponse response = _client_pri.Execute(request);

            return response.Content;

        }

        /// <summary>
        /// Switches a lock at the address in ip1 directly. A zeroconf address gets a JSON POST; any
        /// other address gets a GET whose path encodes the state and a one-character switch id.
        /// </summary>
        public static string putlocks(string ip1, string port1, string id1, string switchstate)
        {
            string req;
            RestResponse response;

            int start_index = ip1.IndexOf("//");
            int end_index = ip1.IndexOf("/", start_index + 2);
            if (end_index>0) 
            {
                req = ip1.Substring(0,end_index);
            }
            else
            {
                req = ip1;
            }

            if (port1 != "NA") {
                req += ":" + port1;
            }

            // Chosen when "zeroconf" appears anywhere in ip1.
            if (ip1.IndexOf("zeroconf") >=0) {

                putlocklrequest compareitem = new putlocklrequest();
                RestRequest request1 = new RestRequest();

                compareitem.deviceid = id1;
                compareitem.data = new switchstruct();
                compareitem.data.switch1 = switchstate;

                var json2 = JsonConvert.SerializeObject(compareitem);
                // Renames the key so the body reads {"deviceid":...,"data":{"switch":...}};
                // Replace changes every occurrence of the text in the JSON.
                json2 = json2.Replace("switch1","switch");
                request1.Method = Method.Post;
                request1.Resource = "/zeroconf/switch";

                using var _client_pri = new RestClient(req);


                request1.RequestFormat = DataFormat.Json;
                request1.AddHeader("Content-Type", "application/json");
                request1.AddJsonBody(json2);
                request1.AddHeader("X-Requested-With", "XMLHttpRequest");
                response = _client_pri.Execute(request1);
            }
            else
            {



                string sid1 = ip1.Substring(end_index + 1, 1);

                // Only the exact string "@on" selects "@1"; any other state selects "@2". With
                // "3", the GET path is "/@13" or "/@23".
                if (switchstate == "@on") 
                {
                    sid1 = "@1" + sid1;
                }
                else
                {
                    sid1 = "@2" + sid1;
                }

                RestRequest request = new RestRequest();
                using var _client_pri = new RestClient(req);

                request.Method = Method.Get;
                request.Resource = "/" + sid1;
                response = _client_pri.Execute(request);

            }
            return response.Content;
        }

        /// <summary>
        /// Sends only the email as plain JSON to the /Campaign base rather than /facerecog.
        /// </summary>
        public static string getresendpass(string email)
        {
            string req = server + "/Campaign";

            faceapis.getresendpassrequest compareitem = new faceapis.getresendpassrequest();
            RestRequest request = new RestRequest();

            compareitem.email = email;

            var json = JsonConvert.SerializeObject(compareitem);

            request.Method = Method.Post;
            request.Resource = "/b4trackqrresendapps.php";

            using var _client_pri = new RestClient(req);


            request.RequestFormat = DataFormat.Json;
            request.AddHeader("Content-Type", "application/json");
            request.AddJsonBody(json);
            request.AddHeader("X-Requested-With", "XMLHttpRequest");
            RestResponse response = _client_pri.Execute(request);

            return response.Content;

        }

        /// <summary>
        /// Sends the id and station together with the current local date and time, split into
        /// separate string fields, in the data_arr envelope under /Campaign.
        /// </summary>
        public static string putiid(string email, string pass, string id, string stationid)
        {
            string Base64Encoded;
            string req = server + "/Campaign";

            faceapis.getidrequest compareitem = new faceapis.getidrequest();
            RestRequest request = new RestRequest();

            compareitem.email = email;
            compareitem.pass = pass;
            compareitem.id = id;
            compareitem.stationid = stationid;
            string year;
            string month;
            string day;
            string hour;
            string minute;
            string second;

            // Reading Now once keeps all six parts from the same instant.
            System.DateTime now = System.DateTime.Now;
            year = now.Year.ToString();
            month = now.Month.ToString();
            day = now.Day.ToString();
            hour = now.Hour.ToString();
            minute = now.Minute.ToString();
            second = now.Second.ToString();

            compareitem.year = year;
            // Pads to two digits, so March becomes "03" and 7 seconds becomes "07"; year is left
            // as produced.
            compareitem.month = month.PadLeft(2,'0');
            compareitem.day = day.PadLeft(2, '0');
            compareitem.hour = hour.PadLeft(2, '0');
            compareitem.minute = minute.PadLeft(2, '0');
            compareitem.second = second.PadLeft(2, '0');

            var json = JsonConvert.SerializeObject(compareitem);
            Base64Encoded = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json));
            request.Method = Method.Post;
            request.Resource = "/qrscanchkthinapi.php";
            string json1 = JsonConvert.SerializeObject(new { data_arr = Base64Encoded });

            using var _client_pri = new RestClient(req);

            request.RequestFormat = DataFormat.Json;
            request.AddHeader("Content-Type", "application/json");
            request.AddJsonBody(json1);
            request.AddHeader("X-Requested-With", "XMLHttpRequest");
            RestResponse response = _client_pri.Execute(request);

            return response.Content;

        }

        /// <summary>
        /// Shifts characters by a random amount with an alternating sign, appends the shift as a
        /// final char, then writes every char as two uppercase hex digits. With shift 3, "ab"
        /// becomes '^' (97-3) and 'e' (98+3), plus char 3, giving "5E6503".
        /// </summary>
        public static string encodepass (string st1)
        {

            string retstr="";
            string retstr1 = "";
            var rand1 = new Random();
            int rr1;

            // Next excludes its upper bound, so the shift is 1 to 18 and differs between calls for
            // the same input.
            rr1 = rand1.Next(1, 19);

            // Starts negative, so even positions are shifted down and odd positions up.
            int sgn1=-1;
            for(int ii=0;ii<st1.Length;ii++ ) { 
                retstr += System.Convert.ToChar(System.Convert.ToChar(st1.Substring(ii,1)) + (rr1*sgn1)).ToString();
                sgn1 = sgn1 * -1;
            }

            // The shift is stored as the last character so decodepass can recover it.
            retstr += System.Convert.ToChar(rr1).ToString();

            for (int ii = 0; ii < retstr.Length; ii++)
            {
                retstr1 += System.Convert.ToInt32(System.Convert.ToChar(retstr.Substring(ii, 1))).ToString("X2");

            }

            return retstr1;
        }

        /// <summary>
        /// Reverses encodepass: reads hex pairs back into chars, takes the last char as the shift,
        /// and applies it with the opposite signs. "5E6503" gives shift 3, then 94+3 = 'a' and
        /// 101-3 = 'b'.
        /// </summary>
        public static string decodepass(string estr1)
        {
            string dstr = "";
            string retstr = "";

            int sgn1 = 1;

            // Steps two hex digits at a time, so the input length must be even for every pair to
            // parse.
            for (int ii = 0; ii < estr1.Length; ii += 2)
            {
                dstr += System.Convert.ToChar(System.Convert.ToInt16(estr1.Substring(ii, 2), 16)).ToString();

            }

            int ll = dstr.Length;
            // ll-1 is the appended shift char, which is excluded from the decoding loop below.
            int rr1 = System.Convert.ToChar(dstr.Substring(ll-1,1));

            for (int ii=0;ii<dstr.Length-1;ii++ )
            {
                // sgn1 starts at +1 to undo the -1 that encodepass applied to the first character.
                retstr += System.Convert.ToChar(System.Convert.ToChar(dstr.Substring(ii, 1)) + (rr1*sgn1)).ToString();
                sgn1 = sgn1 * -1;
            }

            return retstr;

        }

        /// <summary>
        /// Overwrites the file with three lines in the order openpass reads them: email, encoded
        /// pass, station id.
        /// </summary>
        public static void savepass(string email_str, string pass_str, string filepath, Int32 stationid) {

            using (StreamWriter writetext = new StreamWriter(filepath, false))
            {
                writetext.WriteLine(email_str);
                writetext.WriteLine(encodepass(pass_str));
                writetext.WriteLine(stationid);
            }


        }

        /// <summary>
        /// Returns credentials JSON. A missing file yields empty email and pass and stationid 0. If
        /// reading or parsing throws, stationid is set to 0 but email and pass keep whatever was
        /// read before the failure.
        /// </summary>
        public static string openpass(string filepath) {

            string retstr = "";
            string retstr1 = "";
            Int32 rr1 = 0;

            try
            {
                if (File.Exists(filepath))
                {
                    using (StreamReader readtext = new StreamReader(filepath, false))
                    {
                        retstr1 = readtext.ReadLine();
                        retstr = readtext.ReadLine();
                        retstr = decodepass(retstr);
                        // The third line must be a whole number; anything else throws and the
                        // catch resets stationid.
                        rr1 = Int32.Parse(readtext.ReadLine());
                    }

                }
            }
            catch  {
                rr1 = 0;
            }

            
            return JsonConvert.SerializeObject(new credentials { email=retstr1, pass = retstr,stationid=rr1 } );

        }


        /// <summary>
        /// Writes only the encoded pass, as a single line that openpass0 reads back.
        /// </summary>
        public static void savepass0(string pass_str,string filepath)
        {

            using (StreamWriter writetext = new StreamWriter(filepath,false))
            {
                writetext.WriteLine(encodepass(pass_str));
            }
            

        }

        /// <summary>
        /// Returns "" when the file is missing; unlike openpass it has no catch, so a corrupt line
        /// throws to the caller.
        /// </summary>
        public static string openpass0(string filepath)
        {

            string retstr = "";

            if (File.Exists(filepath))
            {
                using (StreamReader readtext = new StreamReader(filepath, false))
                {

                    retstr = readtext.ReadLine();
                }
                retstr = decodepass(retstr);
            }
            return retstr;

        }

        /// <summary>
        /// Lists DirectShow video input devices with their name and device path.
        /// </summary>
        public static List<CameraDevice> GetAllConnectedCameras()
        {
            DsDevice[] capDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);

            int openCvId = 0;



            // The lambda increments the captured counter as ToList enumerates, so devices get
            // OpenCvId 0, 1, 2 in enumeration order.
            return capDevices.Select(v =>
            {
                var cameraDevice = new CameraDevice
                {
                    DeviceId = v.DevicePath,
                    Name = v.Name
                };

                //Set OpenCVId by Order of AllCameras
                cameraDevice.OpenCvId = openCvId++;

                return cameraDevice;
            }).ToList();

        }


    }


}
