// Stand-in for DirectShowLib, which no registry serves here: DirectShow is a Windows device
// enumerator this machine lacks. Only the members that FaceRecognition calls. The video input
// devices are the folders of /sys/class/video4linux (or of the folder that V4L_SYSFS names).
using System;
using System.IO;
using System.Linq;

namespace DirectShowLib
{
    public enum FilterCategory
    {
        VideoInputDevice
    }

    public class DsDevice
    {
        public string Name { get; set; }
        public string DevicePath { get; set; }

        public static DsDevice[] GetDevicesOfCat(FilterCategory category)
        {
            string root = Environment.GetEnvironmentVariable("V4L_SYSFS") ?? "/sys/class/video4linux";

            if (category != FilterCategory.VideoInputDevice || !Directory.Exists(root))
            {
                return new DsDevice[0];
            }

            return Directory.GetDirectories(root).OrderBy(d => Path.GetFileName(d), StringComparer.Ordinal).Select(d => new DsDevice
            {
                Name = File.Exists(Path.Combine(d, "name")) ? File.ReadLines(Path.Combine(d, "name")).FirstOrDefault() : null,
                DevicePath = "/dev/" + Path.GetFileName(d)
            }).ToArray();
        }
    }
}
