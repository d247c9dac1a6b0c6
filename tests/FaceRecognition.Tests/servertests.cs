using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Xunit;
using static FaceRecognition.faceapis;

namespace FaceRecognition.Tests
{
    // The server jobs, against the stand-in of stubs/FaceServer, started once on a free port.
    public class servertests
    {
        const string email = "desk@shop.example";
        const string pass = "s3cret";

        static servertests()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string port = ((IPEndPoint)free.LocalEndpoint).Port.ToString();
            free.Stop();

            string data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
            // With accessedmax at 2, the third visit of one id is refused, which the putiid test
            // relies on.
            File.WriteAllText(data, JsonConvert.SerializeObject(new
            {
                accessedmax = 2,
                accounts = new[] { new {
                    email, pass,
                    emails = new[] { email, "door@shop.example" },
                    campaigns = new[] { new { campaign = "members", ids = new[] { "M001", "M002" } }, new { campaign = "staff", ids = new[] { "S001" } } },
                    faces = new[] { new { campaign = "members", name = "Ann", id = "M001", image = "QW5uJ3MgZmFjZQ==" }, new { campaign = "staff", name = "Sam", id = "S001", image = "U2FtJ3MgZmFjZQ==" } },
                    locks = new[] {
                        new { id = "1", name = "front", stationid = "7", address = "http://127.0.0.1/zeroconf", port, deviceid = "dev1", state = "closed" },
                        new { id = "2", name = "back", stationid = "7", address = "http://127.0.0.1/3", port, deviceid = "relay3", state = "closed" },
                        new { id = "3", name = "gate", stationid = "8", address = "http://127.0.0.1/4", port, deviceid = "relay4", state = "closed" } } } }
            }));

            // FaceServer.Program.Main never returns from its listen loop, so it runs on a
            // background thread that does not keep the test process alive.
            new Thread(() => FaceServer.Program.Main(new[] { port, data })) { IsBackground = true }.Start();
            Environment.SetEnvironmentVariable("FACERECOG_SERVER", "http://127.0.0.1:" + port);

            // Retries a TCP connect every 100 ms for up to 20 seconds. After the deadline the
            // exception filter no longer catches SocketException, so the static constructor throws
            // and every test in the class fails.
            for (DateTime until = DateTime.Now.AddSeconds(20); ; Thread.Sleep(100))
            {
                try { new TcpClient("127.0.0.1", Int32.Parse(port)).Close(); break; }
                catch (SocketException) when (DateTime.Now < until) { }
            }
        }

        [Fact]
        public void getemaillist_gives_the_accounts_emails()
        {
            getemailresponse answer = JsonConvert.DeserializeObject<getemailresponse>(facefunctions.getemaillist(email, pass));
            Assert.Equal(("ok", 2), (answer.status, answer.maxcount));
            Assert.Equal(new[] { email, "door@shop.example" }, answer.data);
        }

        [Fact]
        public void getcampaignlist_gives_the_accounts_campaigns()
        {
            getcampaignresponse answer = JsonConvert.DeserializeObject<getcampaignresponse>(facefunctions.getcampaignlist(email, pass));
            Assert.Equal(new[] { "members", "staff" }, answer.data);
        }

        [Fact]
        public void getidcampaignlist_gives_the_ids_of_a_campaign()
        {
            getidcampaignresponse answer = JsonConvert.DeserializeObject<getidcampaignresponse>(facefunctions.getidcampaignlist(email, pass, "members"));
            Assert.Equal(2, answer.maxcount);
            Assert.Equal(new[] { "M001", "M002" }, answer.data.id);
            Assert.Equal(new[] { "members", "members" }, answer.data.campaign);
        }

        [Fact]
        public void facecompare_finds_an_enrolled_face_of_the_campaign_only()
        {
            // The first call sends Ann's image in campaign members and gets one match. The second
            // sends Sam's image, which is enrolled only under staff, so members gives no match.
            getcompareresponse2 match = JsonConvert.DeserializeObject<getcompareresponse2>(facefunctions.facecompare(email, pass, "1", "members", "r1", 7, "QW5uJ3MgZmFjZQ=="));
            Assert.Equal((1, "Ann", "M001"), (match.matchmax, match.result[0].name, match.result[0].id));

            getcompareresponse2 none = JsonConvert.DeserializeObject<getcompareresponse2>(facefunctions.facecompare(email, pass, "1", "members", "r2", 7, "U2FtJ3MgZmFjZQ=="));
            Assert.Equal(0, none.matchmax);
            Assert.Empty(none.result);
        }

        [Fact]
        public void setlockstate_changes_what_getlocks_shows()
        {
            setlocklresponse set = JsonConvert.DeserializeObject<setlocklresponse>(facefunctions.setlockstate(email, pass, "3", "open"));
            Assert.Equal("ok", set.status);
            getlocklresponse locks = JsonConvert.DeserializeObject<getlocklresponse>(facefunctions.getlocks(email, pass, "8"));
            Assert.Equal(1, locks.maxcount);
            Assert.Equal(new[] { "3", "open" }, new[] { locks.data[0, 0], locks.data[0, 5] });

            Assert.Equal("error", JsonConvert.DeserializeObject<setlocklresponse>(facefunctions.setlockstate(email, pass, "99", "open")).status);
        }

        [Fact]
        public void putlocks_switches_the_locks_that_getlocks_lists()
        {
            getlocklresponse locks = JsonConvert.DeserializeObject<getlocklresponse>(facefunctions.getlocks(email, pass, "7"));

            // Columns 2, 3 and 4 are address, port and device id. Row 0 is lock 1 (dev1) and row 1
            // is lock 2 (relay3), in data file order.
            string zeroconf = facefunctions.putlocks(locks.data[0, 2], locks.data[0, 3], locks.data[0, 4], "on");
            Assert.Equal("{\"deviceid\":\"dev1\",\"switch\":\"on\"}", zeroconf);

            Assert.Contains("\"state\":\"on\"", facefunctions.putlocks(locks.data[1, 2], locks.data[1, 3], locks.data[1, 4], "@on"));
            Assert.Contains("\"state\":\"off\"", facefunctions.putlocks(locks.data[1, 2], locks.data[1, 3], locks.data[1, 4], "@off"));
        }

        [Fact]
        public void putiid_lets_an_id_in_up_to_the_most_times()
        {
            getqridresponse first = JsonConvert.DeserializeObject<getqridresponse>(facefunctions.putiid(email, pass, "S001", "7"));
            Assert.Equal(("ok", "staff", email, "1", "2"), (first.status, first.qrtyp, first.cemail, first.accessed, first.accessedmax));
            Assert.Equal("ok", JsonConvert.DeserializeObject<getqridresponse>(facefunctions.putiid(email, pass, "S001", "7")).status);

            getqridresponse past = JsonConvert.DeserializeObject<getqridresponse>(facefunctions.putiid(email, pass, "S001", "7"));
            Assert.Equal(("error", "2"), (past.status, past.accessed));
            // X999 is in no campaign, so the answer is an error whatever the count.
            Assert.Equal("error", JsonConvert.DeserializeObject<getqridresponse>(facefunctions.putiid(email, pass, "X999", "7")).status);
        }

        [Fact]
        public void getresendpass_knows_only_the_accounts_emails()
        {
            Assert.Equal("ok", JsonConvert.DeserializeObject<geresendpassresponse>(facefunctions.getresendpass(email)).status);
            Assert.Equal("error", JsonConvert.DeserializeObject<geresendpassresponse>(facefunctions.getresendpass("nobody@shop.example")).status);
        }

        [Fact]
        public void a_wrong_password_is_refused()
        {
            getemailresponse answer = JsonConvert.DeserializeObject<getemailresponse>(facefunctions.getemaillist(email, "wrong"));
            Assert.Equal("error", answer.status);
            Assert.Null(answer.data);
        }
    }
}
