/*
 * Defines the JSON shapes exchanged with the face-recognition server, nested inside faceapis so
 * callers can import them with a static using. facefunctions fills the request classes, serializes
 * them with Newtonsoft.Json and returns the server's raw reply text. Callers can then deserialize
 * that text into the matching response class. Most requests are first wrapped in a Base64 envelope
 * whose only key is data_arr. Cstr and CameraDevice are small helpers that sit beside these
 * shapes.
 */
using Newtonsoft.Json;
using System;

namespace FaceRecognition
{
    class faceapis
    {

        /// <summary>
        /// Turns each byte into the char with the same numeric value and joins them, so { 72, 105 }
        /// becomes "Hi"; an empty array returns "".
        /// </summary>
        public static string Cstr(byte[] bytes)
        {
            string retstr = "";

            foreach (char xx in bytes)
            {
                retstr += xx.ToString();
            }

            return retstr;
        }

        /// <summary>
        /// The shape openpass serializes from the saved credentials file, with stationid as a
        /// number rather than a string.
        /// </summary>
        public class credentials
        {
            public string email { get; set; }
            public Int32 stationid { get; set; }
            public string pass { get; set; }

        }

            public class getemailrequest
        {
            public string email { get; set; }
            public string pass { get; set; }

        }

        public class getemailresponse
        {
            public string status { get; set; }
            public string errcode { get; set; }
            public Int32 maxcount { get; set; }
            public string[] data { get; set; }
        }
        /// <summary>
        /// setlockstate never assigns location, so it is serialized as null.
        /// </summary>
        public class setlockrequest
        {
            public string email { get; set; }
            public string pass { get; set; }
            public string location { get; set; }
            public string id { get; set; }
            public string state { get; set; }

        }

        public class setlocklresponse
        {
            public string status { get; set; }
            public string errcode { get; set; }
        }

        /// <summary>
        /// sid is filled from the stationid argument of getlocks.
        /// </summary>
        public class getlockrequest
        {
            public string email { get; set; }
            public string pass { get; set; }
            public string sid { get; set; }

        }

        public class getlocklresponse
        {
            public string status { get; set; }
            public string errcode { get; set; }
            public Int32 maxcount { get; set; }
            /// <summary>
            /// A rectangular two-dimensional array, so the JSON must hold rows of equal length.
            /// </summary>
            public string[,] data { get; set; }
        }

        /// <summary>
        /// Json.NET writes public fields as well as properties, so data is written as a nested
        /// object with a switch1 key, which putlocks renames to switch before sending.
        /// </summary>
        public struct putlocklrequest
        {
            public string deviceid { get; set; }

            /// <summary>
            /// Because switchstruct is a struct, a copy of the default value exists even before
            /// putlocks assigns it.
            /// </summary>
            public switchstruct data;
        }

        public struct switchstruct
        {
            public string switch1 { get; set; }
        }

        /// <summary>
        /// putiid fills the date parts from the local clock; year is unpadded and the others are
        /// padded to two digits.
        /// </summary>
        public class getidrequest
        {
            public string email { get; set; }
            public string pass { get; set; }
            public string id { get; set; }
            public string stationid { get; set; }
            public string year { get; set; }
            public string month { get; set; }
            public string day { get; set; }
            public string hour { get; set; }
            public string minute { get; set; }
            public string second { get; set; }


        }


        public class getidresponse
        {
            public string qrtyp { get; set; }
            public string statusmsg { get; set; }
            public string status { get; set; }
            public string info { get; set; }
            public string cemail { get; set; }
            public string picurl { get; set; }
            public string comment { get; set; }
            public Int32 accessed { get; set; }
            public Int32 accessedmax { get; set; }
            public string qrsecure { get; set; }
        }


        /// <summary>
        /// facecompare sends this object as plain JSON without the data_arr envelope; imgencoded is
        /// passed through unchanged.
        /// </summary>
        public class getcomparerequest
        {
            public string email { get; set; }
            public string pass { get; set; }
            public string apitype { get; set; }
            public string campaign { get; set; }
            public string refno { get; set; }
            public Int32 stationid { get; set; }
            public string imgencoded { get; set; }

        }

        public class getcompareresponse1
        {
            public string status { get; set; }
            public string errcode { get; set; }
            public string refno { get; set; }
        }

        /// <summary>
        /// result is a public field, so Json.NET fills it from a result key alongside the
        /// properties.
        /// </summary>
        public struct getcompareresponse2
        {
            public result[] result;

            public string status { get; set; }
            public string errcode { get; set; }
            public string statusmsg { get; set; }
            public Int32 matchmax { get; set; }


        }
        public struct result
        {
            public string name { get; set; }
            public string id { get; set; }
        }




        /// <summary>
        /// Same shape as the anonymous { data_arr = ... } envelope that facefunctions builds around
        /// Base64 text.
        /// </summary>
        public class requestend
        {
            public string data_arr { get; set; }

        }


        public class getcampaignrequest
        {
            public string email { get; set; }
            public string pass { get; set; }

        }
        public class getcampaignresponse
        {
            public string status { get; set; }
            public string errcode { get; set; }
            public Int32 maxcount { get; set; }
            public string[] data { get; set; }

        }

        public class getidcampaignrequest
        {
            public string email { get; set; }
            public string pass { get; set; }
            public string campaign { get; set; }

        }
        /// <summary>
        /// data holds two string arrays, campaign and id, under one key.
        /// </summary>
        public struct getidcampaignresponse
        {
            public idnresult data;

            public string status { get; set; }
            public string errcode { get; set; }
            public Int32 maxcount { get; set; }

        }
        public struct idnresult
        {
            public string[] campaign { get; set; }
            public string[] id { get; set; }
        }




        /// <summary>
        /// Same keys as getidresponse, but accessed and accessedmax are strings here, so it also
        /// accepts replies where those values are quoted.
        /// </summary>
        public class getqridresponse
        {
            public string qrtyp { get; set; }
            public string statusmsg { get; set; }
            public string status { get; set; }
            public string info { get; set; }
            public string cemail { get; set; }
            public string picurl { get; set; }
            public string comment { get; set; }
            public string accessed { get; set; }
            public string accessedmax { get; set; }
            public string qrsecure { get; set; }
        }

        public class getresendpassrequest
        {
            public string email { get; set; }

        }
        public class geresendpassresponse
        {
            public string status { get; set; }


        }

        /// <summary>
        /// GetAllConnectedCameras fills this; OpenCvId is the device's position in the DirectShow
        /// enumeration.
        /// </summary>
        public class CameraDevice
        {
            public int OpenCvId { get; set; }
            public string Name { get; set; }
            public string DeviceId { get; set; }
        }


    }


}
