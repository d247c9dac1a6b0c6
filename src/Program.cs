/*
 * Runs one job named on the command line. It looks up a public static method of facefunctions by
 * that name, turns the remaining arguments into its parameters, calls it and prints what it
 * returns.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace FaceRecognition
{
    class Program
    {
        public static int Main(string[] args)
        {
            MethodInfo job = args.Length > 0 ? typeof(facefunctions).GetMethod(args[0], BindingFlags.Public | BindingFlags.Static) : null;

            // The argument count must equal the parameter count exactly, so optional parameters
            // must be given too.
            if (job == null || job.GetParameters().Length != args.Length - 1)
            {
                Console.WriteLine("usage: FaceRecognition <job> [arguments], <job> a public static method of facefunctions, the arguments its parameters in order");
                return 1;
            }

            object result = job.Invoke(null, job.GetParameters().Select((p, ii) => p.ParameterType == typeof(Int32) ? (object)Int32.Parse(args[ii + 1]) : args[ii + 1]).ToArray());

            if (result != null)
            {
                // A string result prints as is, without quotes; any other non-null result prints
                // as JSON, and a null or void result prints nothing.
                Console.WriteLine(result is string ? result : JsonConvert.SerializeObject(result));
            }

            return 0;
        }
    }
}
