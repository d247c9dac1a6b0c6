using System;
using System.IO;
using Newtonsoft.Json;
using Xunit;
using static FaceRecognition.faceapis;

namespace FaceRecognition.Tests
{
    // The jobs that need no server.
    public class localtests
    {
        /// <summary>
        /// A new GUID name in the temp folder gives a path that nothing else uses. The file itself
        /// is not created here, so the path also serves as a file that does not exist.
        /// </summary>
        static string tempfile()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void encodepass_then_decodepass_gives_the_text_back()
        {
            Assert.Equal("Pa55 word!", facefunctions.decodepass(facefunctions.encodepass("Pa55 word!")));
        }

        [Fact]
        public void savepass_then_openpass_gives_the_log_in_back()
        {
            string file = tempfile();
            facefunctions.savepass("a@b.example", "s3cret", file, 7);
            credentials back = JsonConvert.DeserializeObject<credentials>(facefunctions.openpass(file));
            Assert.Equal(("a@b.example", "s3cret", 7), (back.email, back.pass, back.stationid));

            // Opening a file that does not exist must give an empty email and pass and stationid
            // 0, not an exception.
            credentials missing = JsonConvert.DeserializeObject<credentials>(facefunctions.openpass(tempfile()));
            Assert.Equal(("", "", 0), (missing.email, missing.pass, missing.stationid));

            // Writes the three lines by hand in the layout the test expects: email, encoded pass,
            // stationid. A stationid that is not a number must come back as 0, while the email and
            // pass still decode.
            File.WriteAllLines(file, new[] { "a@b.example", facefunctions.encodepass("s3cret"), "seven" });
            credentials bad = JsonConvert.DeserializeObject<credentials>(facefunctions.openpass(file));
            Assert.Equal(("a@b.example", "s3cret", 0), (bad.email, bad.pass, bad.stationid));
        }

        [Fact]
        public void savepass0_then_openpass0_gives_the_password_back()
        {
            string file = tempfile();
            facefunctions.savepass0("s3cret", file);
            Assert.Equal("s3cret", facefunctions.openpass0(file));
            Assert.Equal("", facefunctions.openpass0(tempfile()));
        }

        [Fact]
        public void GetAllConnectedCameras_lists_the_video_devices_in_order()
        {
            string root = tempfile();
            foreach (string device in new[] { "video1", "video0" })
            {
                Directory.CreateDirectory(Path.Combine(root, device));
                File.WriteAllText(Path.Combine(root, device, "name"), "Camera " + device + "\n");
            }
            Environment.SetEnvironmentVariable("V4L_SYSFS", root);

            var cameras = facefunctions.GetAllConnectedCameras();

            Assert.Equal(2, cameras.Count);
            Assert.Equal((0, "Camera video0", "/dev/video0"), (cameras[0].OpenCvId, cameras[0].Name, cameras[0].DeviceId));
            Assert.Equal((1, "Camera video1", "/dev/video1"), (cameras[1].OpenCvId, cameras[1].Name, cameras[1].DeviceId));
        }

        [Fact]
        public void Cstr_turns_bytes_into_text()
        {
            Assert.Equal("QR-7", faceapis.Cstr(System.Text.Encoding.ASCII.GetBytes("QR-7")));
        }

        [Fact]
        public void the_start_prints_its_usage_for_an_unknown_job()
        {
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // openpass exists but takes one parameter, so calling it with none fails the count
            // check and also returns 1.
            Assert.Equal(1, Program.Main(new[] { "nosuchjob" }));
            Assert.Equal(1, Program.Main(new[] { "openpass" }));
            Assert.Contains("usage: FaceRecognition <job>", output.ToString());
        }
    }
}
